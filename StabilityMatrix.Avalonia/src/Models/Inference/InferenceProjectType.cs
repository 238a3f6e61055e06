using System.ComponentModel;

namespace StabilityMatrix.Avalonia.Models.Inference;

/// <summary>
/// The kinds of inference project, each a tab type of the inference page.
/// </summary>
public enum InferenceProjectType
{
    [Description("Image to Image")]
    ImageToImage,

    [Description("Upscale")]
    Upscale,

    [Description("Text to Video")]
    TextToVideo,

    [Description("Image to Video")]
    ImageToVideo,
}
