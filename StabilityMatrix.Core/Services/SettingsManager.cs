using System.Text.Json;
using NLog;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Settings;

namespace StabilityMatrix.Core.Services;

public class SettingsManager : ISettingsManager
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The environment variable that points the data folder elsewhere.
    /// </summary>
    public const string DataDirVariable = "SM_DATA_DIR";

    private static readonly JsonSerializerOptions SerializerOptions = new() { WriteIndented = true };

    private readonly List<Action<DirectoryPath>> onLibraryDirSet = [];
    private readonly Lock fileLock = new();

    /// <summary>
    /// The data folder: the environment variable's, else "Data" beside the program.
    /// </summary>
    public static DirectoryPath DefaultLibraryDir =>
        Environment.GetEnvironmentVariable(DataDirVariable) is { Length: > 0 } dir
            ? new DirectoryPath(dir)
            : new DirectoryPath(Path.Combine(AppContext.BaseDirectory, "Data"));

    /// <summary>
    /// The file beside the program that remembers the data folder chosen at the first start
    /// (portable mode needs none: its "Data" folder beside the program is found by itself).
    /// </summary>
    public static FilePath LibraryDirChoiceFile => new(Path.Combine(AppContext.BaseDirectory, "data-dir.txt"));

    /// <summary>
    /// The data folder chosen before: the environment variable's, else the one the choice file
    /// names, else the "Data" folder beside the program if it exists (portable mode); null when
    /// none is chosen yet. The choice file comes first because the image caches keep their files
    /// under "Data" beside the program whichever folder is chosen.
    /// </summary>
    public static DirectoryPath? FindLibraryDir()
    {
        if (Environment.GetEnvironmentVariable(DataDirVariable) is { Length: > 0 })
            return DefaultLibraryDir;
        if (LibraryDirChoiceFile is { Exists: true } file && File.ReadAllText(file).Trim() is { Length: > 0 } chosen)
            return new DirectoryPath(chosen);
        return DefaultLibraryDir is { Exists: true } portable ? portable : null;
    }

    private DirectoryPath? libraryDir;

    public DirectoryPath LibraryDir =>
        libraryDir ?? throw new InvalidOperationException("The data folder is not set");

    public bool IsLibraryDirSet => libraryDir is not null;

    public Settings Settings { get; private set; } = new();

    private FilePath SettingsFile => LibraryDir.JoinFile("settings.json");

    public void SetLibraryDir(DirectoryPath libraryDir)
    {
        libraryDir.Create();
        this.libraryDir = libraryDir;
        LoadSettings();

        foreach (var action in onLibraryDirSet.ToArray())
        {
            action(libraryDir);
        }
    }

    public void RegisterOnLibraryDirSet(Action<DirectoryPath> onLibraryDirSet)
    {
        this.onLibraryDirSet.Add(onLibraryDirSet);

        if (libraryDir is not null)
        {
            onLibraryDirSet(libraryDir);
        }
    }

    public void Transaction(Action<Settings> func)
    {
        func(Settings);
        SaveSettings();
    }

    private void LoadSettings()
    {
        lock (fileLock)
        {
            var file = SettingsFile;
            if (!file.Exists)
            {
                Settings = new Settings();
                return;
            }

            try
            {
                Settings =
                    JsonSerializer.Deserialize<Settings>(File.ReadAllText(file), SerializerOptions)
                    ?? new Settings();
                foreach (var package in Settings.InstalledPackages)
                    package.FullPath = Path.GetFullPath(Path.Combine(LibraryDir, package.LibraryPath));
            }
            catch (JsonException ex)
            {
                Logger.Warn(ex, "Failed to read {File}, using defaults", file);
                Settings = new Settings();
            }
        }
    }

    private void SaveSettings()
    {
        if (!IsLibraryDirSet)
            return;

        lock (fileLock)
        {
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(Settings, SerializerOptions));
        }
    }
}
