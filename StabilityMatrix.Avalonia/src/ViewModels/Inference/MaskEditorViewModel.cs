/*
 * Holds the inpainting mask for a source image on a paint canvas. The canvas can be painted on, or
 * replaced by a mask image chosen from disk. It can be written back to a PNG file as a mask. The
 * dialog is shown full size, with its width capped.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Controls;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The inpainting mask of a source image: painted over it, or loaded from a file; saved as a mask
/// file (white where painted).
/// </summary>
[View(typeof(MaskEditorDialog))]
public partial class MaskEditorViewModel : ContentDialogViewModelBase
{
    /// <summary>
    /// Starts on. Turning it off makes IsMaskUsed false even when the canvas has content, which
    /// keeps the strokes while leaving the mask out.
    /// </summary>
    [ObservableProperty]
    private bool isMaskEnabled = true;

    [ObservableProperty]
    private bool useImageAlphaAsMask;

    public PaintCanvasViewModel PaintCanvasViewModel { get; } = new();

    /// <summary>
    /// Whether a generation uses the mask: enabled and something painted or loaded.
    /// </summary>
    public bool IsMaskUsed => IsMaskEnabled && PaintCanvasViewModel.HasContent;

    /// <summary>
    /// Only *.png is offered when saving. When loading it is listed before the generic image
    /// filter.
    /// </summary>
    private static FilePickerFileType Png { get; } = new("PNG image") { Patterns = ["*.png"] };

    [RelayCommand]
    private async Task LoadMask()
    {
        if (App.MainWindow?.StorageProvider is not { } storage)
            return;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions { FileTypeFilter = [Png, FilePickerFileTypes.ImageAll] });
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } path)
        {
            // Strokes are cleared first, so the loaded file becomes the whole mask and earlier
            // painting does not mix into it.
            PaintCanvasViewModel.Strokes.Clear();
            PaintCanvasViewModel.LayerImagePath = path;
        }
    }

    [RelayCommand]
    private async Task SaveMask()
    {
        if (App.MainWindow?.StorageProvider is not { } storage)
            return;
        var file = await storage.SaveFilePickerAsync(
            new FilePickerSaveOptions { SuggestedFileName = "mask.png", DefaultExtension = "png", FileTypeChoices = [Png] }
        );
        // Nothing is written when the picker is cancelled or the chosen file has no local path.
        if (file?.TryGetLocalPath() is { } path)
            PaintCanvasViewModel.Save(path, asMask: true);
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.Title = "Mask Editor";
        dialog.CloseButtonText = "Close";
        dialog.FullSizeDesired = true;
        // Caps the dialog at 1000 pixels wide even though full size is requested.
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        return dialog;
    }
}
