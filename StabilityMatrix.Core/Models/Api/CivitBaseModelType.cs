using System.ComponentModel;

namespace StabilityMatrix.Core.Models.Api;

/// <summary>
/// The base models that CivitAI tags checkpoints with; each [Description] is the tag's text.
/// </summary>
public enum CivitBaseModelType
{
    [Description("SD 1.5")]
    Sd15,

    [Description("SDXL 1.0")]
    Sdxl10,

    [Description("Pony")]
    Pony,

    [Description("Illustrious")]
    Illustrious,

    [Description("SD 3.5")]
    Sd35,

    [Description("Flux.1 D")]
    Flux1D,

    [Description("Flux.1 S")]
    Flux1S,

    [Description("Other")]
    Other,

    [Description("")]
    NoneYet,
}
