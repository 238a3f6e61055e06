namespace StabilityMatrix.Native;

public static class NativeFileOperations
{
    /// <summary>
    /// Whether deleted files can go to the system's recycle bin: always on Windows and macOS; on
    /// Linux only where the freedesktop.org home trash folder ($XDG_DATA_HOME/Trash, by default
    /// ~/.local/share/Trash) exists.
    /// </summary>
    public static bool IsRecycleBinAvailable { get; } =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS() || Directory.Exists(LinuxTrashDir);

    private static string LinuxTrashDir =>
        Path.Combine(
            Environment.GetEnvironmentVariable("XDG_DATA_HOME") is { Length: > 0 } dataHome
                ? dataHome
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share"),
            "Trash"
        );

    /// <summary>
    /// Moves a file to the recycle bin: the shell's on Windows, ~/.Trash on macOS, and on Linux the
    /// freedesktop.org home trash (the file in Trash/files, where it came from in Trash/info).
    /// </summary>
    public static void MoveFileToRecycleBin(string path)
    {
        if (OperatingSystem.IsWindows())
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(
                path,
                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin
            );
            return;
        }
        var trash = OperatingSystem.IsMacOS()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".Trash")
            : Path.Combine(LinuxTrashDir, "files");
        Directory.CreateDirectory(trash);
        var name = Path.GetFileName(path);
        for (var i = 2; File.Exists(Path.Combine(trash, name)) || Directory.Exists(Path.Combine(trash, name)); i++)
            name = $"{Path.GetFileNameWithoutExtension(path)}.{i}{Path.GetExtension(path)}";
        if (!OperatingSystem.IsMacOS())
        {
            var info = Path.Combine(LinuxTrashDir, "info");
            Directory.CreateDirectory(info);
            File.WriteAllText(
                Path.Combine(info, name + ".trashinfo"),
                $"[Trash Info]\nPath={Uri.EscapeDataString(Path.GetFullPath(path)).Replace("%2F", "/")}\nDeletionDate={DateTime.Now:yyyy-MM-ddTHH:mm:ss}\n"
            );
        }
        File.Move(path, Path.Combine(trash, name));
    }
}
