using System.ComponentModel;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// The kinds of model that the data folder's Models directory keeps apart, each in a folder of its name.
/// </summary>
public enum SharedFolderType
{
    [Description("Checkpoints")]
    StableDiffusion,

    [Description("Lora")]
    Lora,

    [Description("Embeddings")]
    Embeddings,

    [Description("VAE")]
    VAE,

    [Description("ControlNet")]
    ControlNet,

    [Description("Upscalers")]
    ESRGAN,

    [Description("IP Adapter")]
    IpAdapter,

    [Description("CLIP Vision")]
    ClipVision,

    [Description("T2I Adapter")]
    T2IAdapter,

    [Description("Text Encoders")]
    TextEncoders,

    [Description("Other")]
    None,

    [Description("Diffusion Models")]
    DiffusionModels,
}
