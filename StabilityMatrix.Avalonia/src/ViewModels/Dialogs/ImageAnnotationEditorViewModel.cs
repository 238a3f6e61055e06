/*
 * Lets the user draw red annotations over an image and saves the result as a PNG beside the
 * source, named after it with an .annotated suffix.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Controls;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Annotations drawn over an image; saved into a copy beside it ("&lt;name&gt;.annotated.png").
/// </summary>
[View(typeof(ImageAnnotationEditorDialog))]
public partial class ImageAnnotationEditorViewModel : ContentDialogViewModelBase
{
    public PaintCanvasViewModel PaintCanvasViewModel { get; } = new() { PaintBrushColor = Colors.Red, PaintBrushSize = 6 };

    [RelayCommand]
    private void ClearAnnotations() => PaintCanvasViewModel.Clear();

    /// <summary>
    /// Writes the image with its annotations beside it; returns that file.
    /// </summary>
    public string SaveAnnotatedImage()
    {
        // A source image path must be set before saving.
        var source = PaintCanvasViewModel.SourceImagePath!;
        var name = Path.GetFileNameWithoutExtension(source);
        // Strips an existing suffix so that re-annotating does not repeat it. For example,
        // photo.annotated.png gives the name photo.annotated, which becomes photo, and the file
        // photo.annotated.png is overwritten.
        if (name.EndsWith(".annotated"))
            name = name[..^".annotated".Length];
        var path = Path.Combine(Path.GetDirectoryName(source)!, name + ".annotated.png");
        // Not saved as a mask, so the source image is drawn first, then any layer, then the
        // strokes in their own colours.
        PaintCanvasViewModel.Save(path, asMask: false);
        return path;
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.PrimaryButtonText = "Save";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        dialog.FullSizeDesired = true;
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        return dialog;
    }
}
