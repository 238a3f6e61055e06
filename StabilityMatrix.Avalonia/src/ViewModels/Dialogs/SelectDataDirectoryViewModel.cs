using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The choice of the data folder at the first start: a folder typed or browsed to, or portable mode
/// ("Data" beside the program). The folder is checked whenever it changes; Continue sets it as the data folder.
/// </summary>
[View(typeof(SelectDataDirectoryDialog))]
public partial class SelectDataDirectoryViewModel : ContentDialogViewModelBase
{
    private readonly ISettingsManager settingsManager;

    /// <summary>
    /// The folder used in portable mode.
    /// </summary>
    public static string PortableDataDirectory => Path.Combine(AppContext.BaseDirectory, "Data");

    /// <summary>
    /// The folder used when none is typed.
    /// </summary>
    public string DefaultInstallLocation { get; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            AppDomain.CurrentDomain.FriendlyName
        );

    [ObservableProperty]
    private string? dataDirectory;

    [ObservableProperty]
    private bool isPortableMode;

    [ObservableProperty]
    private bool isFatWarningVisible;

    [ObservableProperty]
    private bool isInTempFolder;

    [ObservableProperty]
    private bool isInOneDrive;

    [ObservableProperty]
    private bool isStatusBadgeVisible;

    [ObservableProperty]
    private bool isDirectoryValid;

    [ObservableProperty]
    private string? directoryStatusText;

    public RefreshBadgeViewModel ValidatorRefreshBadge { get; }

    /// <summary>
    /// The folder that Continue sets: portable mode's, the one typed, else the default.
    /// </summary>
    public string SelectedDirectory =>
        IsPortableMode ? PortableDataDirectory
        : string.IsNullOrWhiteSpace(DataDirectory) ? DefaultInstallLocation
        : DataDirectory.Trim();

    public SelectDataDirectoryViewModel(ISettingsManager settingsManager)
    {
        this.settingsManager = settingsManager;
        ValidatorRefreshBadge = new RefreshBadgeViewModel
        {
            RefreshFunc = () => Task.FromResult(ValidateDataDirectory()),
            SuccessToolTipText = "The folder can be used",
            FailToolTipText = "The folder cannot be used",
        };
    }

    public override void OnLoaded() => ValidatorRefreshBadge.RefreshCommand.Execute(null);

    partial void OnDataDirectoryChanged(string? value) => ValidatorRefreshBadge.RefreshCommand.Execute(null);

    partial void OnIsPortableModeChanged(bool value) => ValidatorRefreshBadge.RefreshCommand.Execute(null);

    [RelayCommand]
    private async Task ShowFolderBrowserDialog()
    {
        var storage = App.MainWindow?.StorageProvider;
        if (storage is null)
            return;
        var folders = await storage.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { Title = "Select data folder", AllowMultiple = false }
        );
        if (folders.FirstOrDefault()?.TryGetLocalPath() is { } path)
            DataDirectory = path;
    }

    /// <summary>
    /// Checks <see cref="SelectedDirectory"/>: it must be a full path whose folder exists or can be made,
    /// and can be written to. Also sets the FAT, temp folder and OneDrive warnings.
    /// </summary>
    private bool ValidateDataDirectory()
    {
        var path = SelectedDirectory;
        IsStatusBadgeVisible = true;
        IsFatWarningVisible = IsInTempFolder = IsInOneDrive = false;

        if (!Path.IsPathFullyQualified(path))
            return SetStatus(false, "Enter a full path");

        var fullPath = Path.GetFullPath(path);
        IsInTempFolder = IsUnder(fullPath, Path.GetTempPath());
        IsInOneDrive = fullPath
            .Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
            .Any(part => part.StartsWith("OneDrive", StringComparison.OrdinalIgnoreCase));
        IsFatWarningVisible = GetDriveFormat(fullPath) is { } format
            && (format.Contains("fat", StringComparison.OrdinalIgnoreCase) || format.Equals("msdos", StringComparison.OrdinalIgnoreCase));

        // The nearest folder that exists must take a new file: the data folder itself, or where it will be made.
        var existing = fullPath;
        while (!Directory.Exists(existing))
        {
            if (File.Exists(existing) || Path.GetDirectoryName(existing) is not { } parent)
                return SetStatus(false, "The folder cannot be created here");
            existing = parent;
        }

        try
        {
            var probe = Path.Combine(existing, $".write-test-{Guid.NewGuid():N}");
            File.WriteAllText(probe, "");
            File.Delete(probe);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return SetStatus(false, "The folder cannot be written to");
        }

        return SetStatus(true, existing == fullPath ? "The folder can be used" : "The folder will be created");
    }

    private bool SetStatus(bool isValid, string text)
    {
        IsDirectoryValid = isValid;
        DirectoryStatusText = text;
        return isValid;
    }

    private static bool IsUnder(string path, string folder)
    {
        var root = Path.GetFullPath(folder);
        if (!Path.EndsInDirectorySeparator(root))
            root += Path.DirectorySeparatorChar;
        return (path + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.Ordinal);
    }

    /// <summary>
    /// The format of the drive (mount) that holds the path, if known.
    /// </summary>
    private static string? GetDriveFormat(string path)
    {
        try
        {
            return DriveInfo
                .GetDrives()
                .Where(d => IsUnder(path, d.RootDirectory.FullName))
                .MaxBy(d => d.RootDirectory.FullName.Length)
                ?.DriveFormat;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Sets the chosen folder as the data folder, then closes the dialog.
    /// </summary>
    public override void OnPrimaryButtonClick()
    {
        if (!IsDirectoryValid)
            return;
        settingsManager.SetLibraryDir(new DirectoryPath(SelectedDirectory));
        base.OnPrimaryButtonClick();
    }
}
