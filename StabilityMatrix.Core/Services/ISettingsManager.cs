using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Settings;

namespace StabilityMatrix.Core.Services;

public interface ISettingsManager
{
    DirectoryPath LibraryDir { get; }

    bool IsLibraryDirSet { get; }

    Settings Settings { get; }

    /// <summary>
    /// Sets the data folder, loads its settings and runs the callbacks registered for it.
    /// </summary>
    void SetLibraryDir(DirectoryPath libraryDir);

    /// <summary>
    /// Runs the action each time the data folder is set, and now if it is set already.
    /// </summary>
    void RegisterOnLibraryDirSet(Action<DirectoryPath> onLibraryDirSet);

    /// <summary>
    /// Changes the settings and saves them.
    /// </summary>
    void Transaction(Action<Settings> func);
}
