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
}
