/*
 * Shows the PNG files of the library's inference output folder as a list, newest last-write time
 * first, and narrowed to names that contain the search text in any letter case. Refresh rebuilds
 * the whole list, and it runs when the card loads and on each change of SearchQuery. Each
 * per-image command forwards to the matching command on the LocalImageFile it is given. These
 * commands can run only while IsOpen is true, ImageClick flips IsOpen, and the
 * NotifyCanExecuteChangedFor list makes them re-check it. IsOpen and SearchQuery are saved under
 * the short JSON names "o" and "s".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using AsyncImageLoader;
using Avalonia.Media.Imaging;
using Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Database;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging.Abstractions;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Card view model for the images of the output folder, newest first
/// </summary>
[View(typeof(ImageFolderCard))]
public partial class ImageFolderCardViewModel(
    INotificationService notificationService,
    ISettingsManager settingsManager)
    : LoadableViewModelBase
{
    /// <summary>
    /// The data folder's output folder, where the inference tabs save what they generate.
    /// </summary>
    [JsonIgnore]
    public DirectoryPath OutputDir => settingsManager.LibraryDir.JoinDir("Images", "Inference");

    /// <summary>
    /// Lists the output folder's images, newest first, those whose name has the search text.
    /// </summary>
    public void Refresh()
    {
        // One handler is made per refresh and shared by every LocalImageFile that the refresh
        // creates.
        var handler = new LocalImageFileHandler(notificationService, settingsManager);
        // A missing folder gives an empty list instead of the exception that EnumerateFiles would
        // throw; only the folder's top level is searched.
        var files = OutputDir.Exists ? Directory.EnumerateFiles(OutputDir, "*.png") : [];
        // Load replaces the collection's contents; for example, the search "cat" keeps
        // "Cat_01.png" but drops "dog.png", and the survivors are then ordered by UTC write time,
        // latest first.
        LocalImages.Load(
            files
                .Where(file => string.IsNullOrEmpty(SearchQuery) || Path.GetFileName(file).Contains(SearchQuery, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .Select(file => new LocalImageFile(file, handler))
        );
    }

    /// <summary>
    /// Each change of the search text, keystroke by keystroke when bound to a text box, rescans the
    /// folder from disk.
    /// </summary>
    partial void OnSearchQueryChanged(string? value) => Refresh();

    /// <summary>
    /// Fills the list the first time the card is shown.
    /// </summary>
    public override void OnLoaded() => Refresh();

    /// <summary>
    /// Not saved with the card: an unset size has a NaN aspect ratio, which JSON cannot hold.
    /// </summary>
    [JsonIgnore]
    public Size ImageSize { get; set; }

    /// <summary>
    /// Gates every per-image command through CanOpen, and the attribute makes the listed commands
    /// re-check it each time this value changes.
    /// </summary>
    [property: JsonPropertyName("o")]
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(
        nameof(ImageDeleteCommand),
        nameof(ImageCopyCommand),
        nameof(ImageOpenCommand),
        nameof(ImageExportPngWithMetadataCommand),
        nameof(ImageExportPngCommand),
        nameof(ImageExportJpegCommand),
        nameof(ImageExportWebpCommand),
        nameof(CopySeedToClipboardCommand),
        nameof(CopyPromptToClipboardCommand),
        nameof(CopyNegativePromptToClipboardCommand),
        nameof(CopyModelNameToClipboardCommand),
        nameof(CopyModelHashToClipboardCommand)
    )]
    private bool isOpen;

    /// <summary>
    /// Null or empty shows every PNG in the folder.
    /// </summary>
    [property: JsonPropertyName("s")]
    [ObservableProperty]
    private string? searchQuery;

    /// <summary>
    /// Is repopulated as a whole by Refresh, and ImageDelete also removes single entries from it.
    /// </summary>
    public IObservableCollection<LocalImageFile> LocalImages { get; } =
        new ObservableCollectionExtended<LocalImageFile>();
    
    /// <summary>
    /// Toggles IsOpen, which enables or disables all the per-image commands at once; the clicked
    /// file does not change what happens.
    /// </summary>
    [RelayCommand]
    private async Task ImageClick(LocalImageFile file)
    {
        IsOpen = !IsOpen;
    }
    
    /// <summary>
    /// The entry is removed only after the file's own delete command completes; if that command
    /// throws, the entry stays in the list.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageDelete(LocalImageFile file)
    {
        // Delete
        await file.DeleteCommand.ExecuteAsync(null);
            
        // Remove from source
        if (LocalImages.Contains(file))
        {
            LocalImages.Remove(file);
        }
    }
    
    /// <summary>
    /// Like each command below, this passes a null parameter to the file's own command and shares
    /// the CanOpen gate.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageCopy(LocalImageFile file)
    {
        await file.CopyCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageOpen(LocalImageFile file)
    {
        await file.OpenCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageExportPngWithMetadata(LocalImageFile file)
    {
        await file.ExportPngWithMetadataCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageExportPng(LocalImageFile file)
    {
        await file.ExportPngCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageExportJpeg(LocalImageFile file)
    {
        await file.ExportJpegCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task ImageExportWebp(LocalImageFile file)
    {
        // Each export format maps to its own command on the file, so the format is chosen by the
        // file's command and not here.
        await file.ExportWebpCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task CopySeedToClipboard(LocalImageFile file)
    {
        await file.CopySeedToClipboardCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task CopyPromptToClipboard(LocalImageFile file)
    {
        await file.CopyPromptToClipboardCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task CopyNegativePromptToClipboard(LocalImageFile file)
    {
        await file.CopyNegativePromptToClipboardCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task CopyModelNameToClipboard(LocalImageFile file)
    {
        await file.CopyModelNameToClipboardCommand.ExecuteAsync(null);
    }

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task CopyModelHashToClipboard(LocalImageFile file)
    {
        await file.CopyModelHashToClipboardCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Mirrors IsOpen; it raises no change event of its own, so commands learn of changes only
    /// through the NotifyCanExecuteChangedFor list on isOpen.
    /// </summary>
    [JsonIgnore]
    public bool CanOpen => IsOpen;
}
