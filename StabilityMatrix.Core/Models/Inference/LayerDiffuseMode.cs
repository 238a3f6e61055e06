using System.ComponentModel;

namespace StabilityMatrix.Core.Models.Inference;

/// <summary>
/// How LayerDiffuse generates transparent images, by model family; None leaves it off.
/// </summary>
public enum LayerDiffuseMode
{
    [Description("None")]
    None,

    [Description("Generate foreground with transparency (SD 1.5)")]
    GenerateForegroundWithTransparencySD15,

    [Description("Generate foreground with transparency (SDXL)")]
    GenerateForegroundWithTransparencySDXL,
}
