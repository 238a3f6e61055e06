/*
 * Loads the release notes when the dialog appears and keeps one entry selected for the Markdown
 * view. OnLoaded fills ReleaseEntries from the update helper and selects the first entry. If the
 * request fails with a network error, a cancellation or an invalid operation, the failure is
 * logged and HasLoadError is set instead. The GitHub command opens the helper's changelog URL.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Update;
using StabilityMatrix.Core.Updater;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The release notes of each version, read from the update server's changelog when shown.
/// </summary>
[View(typeof(ChangelogDialog))]
public partial class ChangelogViewModel(UpdateHelper updateHelper) : ContentDialogViewModelBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool hasLoadError;

    [ObservableProperty]
    private IReadOnlyList<ChangelogEntry> releaseEntries = [];

    /// <summary>
    /// Changing the selection also raises a change for SelectedEntryMarkdown, so the Markdown view
    /// follows it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedEntryMarkdown))]
    private ChangelogEntry? selectedEntry;

    public string? SelectedEntryMarkdown => SelectedEntry?.Markdown;

    public override async void OnLoaded()
    {
        IsLoading = true;
        try
        {
            ReleaseEntries = await updateHelper.GetChangelogAsync();
            // With an empty changelog this is null, and so is SelectedEntryMarkdown.
            SelectedEntry = ReleaseEntries.FirstOrDefault();
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or TaskCanceledException)
        {
            Logger.Warn(ex, "Changelog could not be loaded");
            HasLoadError = true;
        }
        // Reached after a success and after a caught failure alike.
        IsLoading = false;
    }

    /// <summary>
    /// Opens the changelog in the browser.
    /// </summary>
    [RelayCommand]
    private void ViewOnGitHub() => IOCommands.OpenUrlCommand.Execute(updateHelper.ChangelogUrl?.ToString());
}
