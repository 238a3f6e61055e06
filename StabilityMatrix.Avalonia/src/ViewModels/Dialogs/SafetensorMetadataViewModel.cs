using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The metadata read from a .safetensors file's header; a trained tag's button copies it.
/// </summary>
[View(typeof(SafetensorMetadataDialog))]
public partial class SafetensorMetadataViewModel : ContentDialogViewModelBase
{
    [ObservableProperty]
    private string? modelName;

    [ObservableProperty]
    private SafetensorMetadata? metadata;

    [RelayCommand]
    private Task CopyTagToClipboard(string tag) => App.MainWindow?.Clipboard?.SetTextAsync(tag) ?? Task.CompletedTask;
}
