using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Inference;

namespace StabilityMatrix.Avalonia.Extensions;

public static class InferenceProjectTypeExtensions
{
    /// <summary>
    /// The view model of a tab of that project type.
    /// </summary>
    public static Type? ToViewModelType(this InferenceProjectType type) =>
        type switch
        {
            InferenceProjectType.ImageToImage => typeof(InferenceImageToImageViewModel),
            InferenceProjectType.Upscale => typeof(InferenceImageUpscaleViewModel),
            InferenceProjectType.TextToVideo => typeof(InferenceTextToVideoViewModel),
            InferenceProjectType.ImageToVideo => typeof(InferenceImageToVideoViewModel),
            _ => null,
        };
}
