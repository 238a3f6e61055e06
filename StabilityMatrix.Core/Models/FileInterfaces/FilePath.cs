/*
 * Wraps a file path that Path.GetFullPath makes absolute at construction, with its name, whether
 * it exists and its parent folder; it converts to and from a string implicitly.
 */
namespace StabilityMatrix.Core.Models.FileInterfaces;

public class FilePath(string fullPath)
{
    public string FullPath { get; } = Path.GetFullPath(fullPath);

    public string Name => Path.GetFileName(FullPath);

    public bool Exists => File.Exists(FullPath);

    /// <summary>
    /// Null when FullPath is a root, which has no parent folder.
    /// </summary>
    public DirectoryPath? Directory =>
        Path.GetDirectoryName(FullPath) is { } dir ? new DirectoryPath(dir) : null;

    public override string ToString() => FullPath;

    public static implicit operator string(FilePath path) => path.FullPath;

    public static implicit operator FilePath(string path) => new(path);
}
