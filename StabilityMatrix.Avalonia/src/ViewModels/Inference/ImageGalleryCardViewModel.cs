/*
 * Keeps a list of image sources and a selected index, and derives the shown image and the
 * navigation flags from these two values. Changing the index, or replacing the whole list,
 * re-picks SelectedImage, and an index outside the list gives null. PreviewImage is a separate
 * bitmap that is not tied to the list. Among these properties, only IsPreviewOverlayEnabled lacks
 * JsonIgnore.
 */
using System.Text.Json.Serialization;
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
using Avalonia;
using Avalonia.Media.Imaging;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Models;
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
using Avalonia.Collections;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Card view model for image gallery, displays a single selected image with a list of images below
/// </summary>
[View(typeof(ImageGalleryCard))]
public partial class ImageGalleryCardViewModel : LoadableViewModelBase
{
    [ObservableProperty]
    private bool isPreviewOverlayEnabled;

    /// <summary>
    /// Only replacing the list raises the dependent notifications; adding to the existing list in
    /// place does not refresh HasMultipleImages or CanNavigateForward.
    /// </summary>
    [property: JsonIgnore]
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMultipleImages), nameof(CanNavigateForward))]
    private AvaloniaList<ImageSource> imageSources = [];

    /// <summary>
    /// Zero-based position into ImageSources; CanNavigateBack and CanNavigateForward follow it.
    /// </summary>
    [property: JsonIgnore]
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanNavigateBack), nameof(CanNavigateForward))]
    private int selectedImageIndex;

    [property: JsonIgnore]
    [ObservableProperty]
    private ImageSource? selectedImage;

    [JsonIgnore]
    public bool HasMultipleImages => ImageSources.Count > 1;

    [property: JsonIgnore]
    [ObservableProperty]
    private Bitmap? previewImage;
    
    /// <summary>
    /// With three images, index 0 gives false and indexes 1 and 2 give true.
    /// </summary>
    [JsonIgnore]
    public bool CanNavigateBack => SelectedImageIndex > 0;
    
    /// <summary>
    /// With three images, index 2 gives 2 &lt; 2, which is false; with an empty list, index 0 gives
    /// 0 &lt; -1, which is also false.
    /// </summary>
    [JsonIgnore]
    public bool CanNavigateForward => SelectedImageIndex < ImageSources.Count - 1;

    /// <summary>
    /// The shown image follows the selected index.
    /// </summary>
    partial void OnSelectedImageIndexChanged(int value) =>
        SelectedImage = value >= 0 && value < ImageSources.Count ? ImageSources[value] : null;

    /// <summary>
    /// A new list keeps the old index, so index 2 with a new one-image list selects null until the
    /// index is changed.
    /// </summary>
    partial void OnImageSourcesChanged(AvaloniaList<ImageSource> value) => OnSelectedImageIndexChanged(SelectedImageIndex);
}
