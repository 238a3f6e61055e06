using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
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
}
