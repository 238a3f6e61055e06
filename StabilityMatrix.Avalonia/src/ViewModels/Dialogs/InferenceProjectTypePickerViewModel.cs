/*
 * Lists the new-tab types in category groups. Select records the clicked entry's type and closes
 * with the primary result, while SetCompactMode writes the setting and closes with the close
 * result, leaving no type chosen.
 */
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Picks the type of a new inference tab; the compact menu choice is saved in the settings.
/// </summary>
[View(typeof(InferenceProjectTypePickerDialog))]
public partial class InferenceProjectTypePickerViewModel(ISettingsManager settingsManager) : ContentDialogViewModelBase
{
    /// <summary>
    /// Two groups of two entries each, and each entry pairs a project type with its label,
    /// description and icon.
    /// </summary>
    public IReadOnlyList<InferenceProjectTypeCategoryGroup> CategoryGroups { get; } =
    [
        new(
            "Image",
            [
                new(InferenceProjectType.ImageToImage, "Image to Image", "Make a new image from a source image and a prompt", Symbol.ImageArrowForward),
                new(InferenceProjectType.Upscale, "Upscale", "Enlarge an image with an upscaler model or a scale method", Symbol.ResizeImage),
            ]
        ),
        new(
            "Video",
            [
                new(InferenceProjectType.TextToVideo, "Text to Video", "Make a short video from a prompt", Symbol.VideoClip),
                new(InferenceProjectType.ImageToVideo, "Image to Video", "Animate a source image into a short video", Symbol.Video),
            ]
        ),
    ];

    /// <summary>
    /// Stays null unless Select ran, so a caller can tell a chosen type from a dismissal or the
    /// compact-mode exit.
    /// </summary>
    public InferenceProjectType? SelectedProjectType { get; private set; }

    [RelayCommand]
    private void Select(InferenceProjectTypeInfo info)
    {
        // Set before closing so the type is already in place when the caller reads the dialog's
        // result.
        SelectedProjectType = info.ProjectType;
        OnPrimaryButtonClick();
    }

    [RelayCommand]
    private void SetCompactMode()
    {
        settingsManager.Transaction(s => s.IsCompactNewTabMenuEnabled = true);
        OnCloseButtonClick();
    }
}
