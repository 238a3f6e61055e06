using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Controls;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The source image of a tab, chosen from a file.
/// </summary>
[View(typeof(SelectImageCard))]
public partial class SelectImageCardViewModel : LoadableViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsImageSelected))]
    private string? imagePath;

    public bool IsImageSelected => !string.IsNullOrEmpty(ImagePath);

    [RelayCommand]
    private async Task SelectImage()
    {
        if (App.MainWindow?.StorageProvider is not { } storage)
            return;
        var files = await storage.OpenFilePickerAsync(
            new FilePickerOpenOptions { FileTypeFilter = [FilePickerFileTypes.ImageAll] }
        );
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } path)
            ImagePath = path;
    }

    /// <summary>
    /// The mask painted over the image (not saved with the card).
    /// </summary>
    public MaskEditorViewModel MaskEditorViewModel { get; } = new();

    partial void OnImagePathChanged(string? value) => MaskEditorViewModel.PaintCanvasViewModel.SourceImagePath = value;

    [RelayCommand]
    private async Task EditMask() => await MaskEditorViewModel.GetDialog().ShowAsync(App.MainWindow);

    /// <summary>
    /// Annotates the image; once saved, the annotated copy is the card's image.
    /// </summary>
    [RelayCommand]
    private async Task Annotate()
    {
        var editor = new ImageAnnotationEditorViewModel();
        editor.PaintCanvasViewModel.SourceImagePath = ImagePath;
        if (await editor.GetDialog().ShowAsync(App.MainWindow) == FAContentDialogResult.Primary)
            ImagePath = editor.SaveAnnotatedImage();
    }
}
