/*
 * Wraps a folder path that Path.GetFullPath makes absolute against the current directory at
 * construction. JoinFile and JoinDir build paths under it, and implicit conversions let it stand
 * in for a string.
 */
namespace StabilityMatrix.Core.Models.FileInterfaces;

public class DirectoryPath(string fullPath)
{
    public string FullPath { get; } = Path.GetFullPath(fullPath);

    public string Name => Path.GetFileName(FullPath);

    public bool Exists => System.IO.Directory.Exists(FullPath);

    public void Create() => System.IO.Directory.CreateDirectory(FullPath);

    /// <summary>
    /// Path.Combine drops every part before a rooted one, so an absolute argument replaces
    /// FullPath.
    /// </summary>
    public FilePath JoinFile(params string[] paths) => new(Path.Combine([FullPath, .. paths]));

    public DirectoryPath JoinDir(params string[] paths) => new(Path.Combine([FullPath, .. paths]));

    public override string ToString() => FullPath;

    public static implicit operator string(DirectoryPath path) => path.FullPath;

    public static implicit operator DirectoryPath(string path) => new(path);
}
