using System.Diagnostics;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Models.Update;
using StabilityMatrix.Core.Services;
using StabilityMatrix.Core.Updater;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Announces a newer version: Install Now downloads its archive, unpacks it into the install
/// folder (<see cref="UpdateHelper.GetInstallDir"/>) and relaunches the program.
/// </summary>
[View(typeof(UpdateDialog))]
public partial class UpdateViewModel(UpdateHelper updateHelper, ISettingsManager settingsManager)
    : ContentDialogViewModelBase
{
    public static Version CurrentVersion => typeof(App).Assembly.GetName().Version!;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewVersionText), nameof(ReleaseNotes))]
    private UpdateInfo? updateInfo;

    [ObservableProperty]
    private string? updateText;

    [ObservableProperty]
    private bool showProgressBar;

    [ObservableProperty]
    private bool isProgressIndeterminate;

    [ObservableProperty]
    private double progressValue;

    public string CurrentVersionText => "v" + CurrentVersion.ToString(3);

    public string? NewVersionText => UpdateInfo is null ? null : "v" + UpdateInfo.Version;

    public string? ReleaseNotes => UpdateInfo?.ReleaseNotes;

    /// <summary>
    /// Asks the update server for a newer version; true if there is one. A failed check throws
    /// HttpRequestException.
    /// </summary>
    public async Task<bool> CheckForUpdateAsync()
    {
        UpdateInfo = await updateHelper.CheckForUpdateAsync(CurrentVersion);
        UpdateText = null;
        return UpdateInfo is not null;
    }

    /// <summary>
    /// The check at start: a failed check is only logged.
    /// </summary>
    public async Task ShowIfUpdateAvailableAsync()
    {
        try
        {
            if (await CheckForUpdateAsync())
                await GetDialog().ShowAsync();
        }
        catch (HttpRequestException) { }
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.Resources["ContentDialogMaxWidth"] = 900d;
        return dialog;
    }

    [RelayCommand]
    private async Task InstallUpdate()
    {
        if (UpdateInfo is null)
            return;
        ShowProgressBar = true;
        IsProgressIndeterminate = true;
        UpdateText = $"Downloading v{UpdateInfo.Version}...";
        try
        {
            var installDir = UpdateHelper.GetInstallDir(settingsManager.LibraryDir);
            await updateHelper.DownloadAndInstallAsync(
                UpdateInfo,
                installDir,
                new Progress<ProgressReport>(report =>
                {
                    IsProgressIndeterminate = report.IsIndeterminate;
                    ProgressValue = report.Percentage;
                })
            );
            UpdateText = "Relaunching...";
            Relaunch(installDir);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or InvalidDataException)
        {
            ShowProgressBar = false;
            UpdateText = $"The update failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Starts the program that the update brought (the file of this program's name in the install
    /// folder), else this program again, and ends this one.
    /// </summary>
    private static void Relaunch(DirectoryPath installDir)
    {
        var program = Environment.ProcessPath!;
        var installed = installDir.JoinFile(Path.GetFileName(program));
        Process.Start(installed.Exists ? installed.FullPath : program);
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
