using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Core.Helper;

/// <summary>
/// A model file to download: where from, and into which models folder.
/// </summary>
public record RemoteResource(Uri Url, SharedFolderType ContextType)
{
    public string FileName => Path.GetFileName(Url.AbsolutePath);
}

/// <summary>
/// The companion files (text encoders, VAEs) that inference workflows need, as HuggingFace downloads.
/// </summary>
public static class RemoteModels
{
    private static RemoteResource HuggingFace(string repoAndPath, SharedFolderType type) =>
        new(new Uri($"https://huggingface.co/{repoAndPath}"), type);

    public static RemoteResource FluxVae { get; } =
        HuggingFace("black-forest-labs/FLUX.1-schnell/resolve/main/ae.safetensors", SharedFolderType.VAE);
    public static RemoteResource QwenImageVae { get; } =
        HuggingFace("Comfy-Org/Qwen-Image_ComfyUI/resolve/main/split_files/vae/qwen_image_vae.safetensors", SharedFolderType.VAE);
    public static RemoteResource Flux2Vae { get; } =
        HuggingFace("Comfy-Org/flux2-dev/resolve/main/split_files/vae/flux2-vae.safetensors", SharedFolderType.VAE);
    public static RemoteResource Qwen3_4bTextEncoder { get; } =
        HuggingFace("Comfy-Org/z_image_turbo/resolve/main/split_files/text_encoders/qwen_3_4b.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Qwen3_8bTextEncoder { get; } =
        HuggingFace("Comfy-Org/flux2-klein/resolve/main/split_files/text_encoders/qwen_3_8b.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Qwen3Vl4bTextEncoder { get; } =
        HuggingFace("Comfy-Org/krea2/resolve/main/split_files/text_encoders/qwen_3_vl_4b.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource ClipLTextEncoder { get; } =
        HuggingFace("comfyanonymous/flux_text_encoders/resolve/main/clip_l.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource T5XxlFp8ScaledTextEncoder { get; } =
        HuggingFace("comfyanonymous/flux_text_encoders/resolve/main/t5xxl_fp8_e4m3fn_scaled.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Qwen3_06bBaseTextEncoder { get; } =
        HuggingFace("Comfy-Org/anima/resolve/main/split_files/text_encoders/qwen_3_06b_base.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource ClipLHiDreamTextEncoder { get; } =
        HuggingFace("Comfy-Org/HiDream-I1_ComfyUI/resolve/main/split_files/text_encoders/clip_l_hidream.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource ClipGHiDreamTextEncoder { get; } =
        HuggingFace("Comfy-Org/HiDream-I1_ComfyUI/resolve/main/split_files/text_encoders/clip_g_hidream.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Llama31_8bInstructTextEncoder { get; } =
        HuggingFace("Comfy-Org/HiDream-I1_ComfyUI/resolve/main/split_files/text_encoders/llama_3.1_8b_instruct_fp8_scaled.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Qwen25Vl7bTextEncoder { get; } =
        HuggingFace("Comfy-Org/Qwen-Image_ComfyUI/resolve/main/split_files/text_encoders/qwen_2.5_vl_7b_fp8_scaled.safetensors", SharedFolderType.TextEncoders);
    public static RemoteResource Qwen35_9bTextEncoder { get; } =
        HuggingFace("Comfy-Org/moss-image/resolve/main/split_files/text_encoders/qwen_3.5_9b.safetensors", SharedFolderType.TextEncoders);
}
