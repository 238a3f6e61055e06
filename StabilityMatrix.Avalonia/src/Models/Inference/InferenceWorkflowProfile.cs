/*
 * Defines a closed set of shared profile instances, each bundling a model family's clip type,
 * latent kind, shift and guidance switches, recommended sampler defaults, and the text-encoder and
 * VAE companion files it needs. Detect picks a profile for a selected model, first from its
 * connected base-model tag and then from filename patterns, while FromKey, FromLegacyValue and
 * ForClipType look profiles up in All. Static auto-properties initialize in textual order, so
 * companions assigned directly must stay above the profiles that use them, and All must stay below
 * every profile it lists.
 */
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Extensions;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api;
using StabilityMatrix.Core.Models.Api.Comfy;

namespace StabilityMatrix.Avalonia.Models.Inference;

/// <summary>
/// Derived from <see cref="HybridModelFile"/>, <see cref="ConnectedModelInfo"/>, and filename.
/// </summary>
[JsonConverter(typeof(InferenceWorkflowProfileJsonConverter))]
public sealed partial class InferenceWorkflowProfile
{
    /// <summary>
    /// Fallback returned by FromKey and FromLegacyValue when nothing matches. It sets no clip type,
    /// so ForClipType never returns it for a non-null clip type.
    /// </summary>
    public static InferenceWorkflowProfile Auto { get; } =
        new()
        {
            Key = "Auto",
            DisplayName = "Auto",
            LegacyValue = 0
        };

    /// <summary>
    /// Matched case-insensitively by FromKey, so "flux2" finds Flux2. Keys must stay unique, or the
    /// earlier profile in All wins.
    /// </summary>
    public required string Key { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>
    /// Numeric code read by FromLegacyValue. MossImage leaves it null, and a null never equals an
    /// int, so no legacy value maps to MossImage.
    /// </summary>
    public int? LegacyValue { get; init; }

    /// <summary>
    /// Compared with ordinal, case-sensitive equality in ForClipType. Several profiles share a
    /// value, such as lumina2 and krea2.
    /// </summary>
    public string? ClipType { get; init; }

    /// <summary>
    /// Null on Auto and Custom, false on DefaultCheckpoint and true on every other profile.
    /// </summary>
    public bool? UsesStandaloneLoader { get; init; }

    /// <summary>
    /// Null on Auto, Custom and Flux, false on DefaultCheckpoint and true on the rest.
    /// </summary>
    public bool? RequiresStandaloneFile { get; init; }

    /// <summary>
    /// Left at the enum's default value on Auto, DefaultCheckpoint and Anima.
    /// </summary>
    public LatentType Latent { get; init; }

    public bool UsesFlux2Scheduler { get; init; }

    public bool UsesFluxGuidance { get; init; }

    public bool UsesAuraFlowShift { get; init; }

    public bool UsesSd3ModelSamplingShift { get; init; }

    /// <summary>
    /// True when either shift style is set. ZImageBase, ZImageTurbo and QwenImage use the AuraFlow
    /// flag, and HiDream uses the SD3 one.
    /// </summary>
    public bool UsesShift => UsesAuraFlowShift || UsesSd3ModelSamplingShift;

    /// <summary>
    /// Null on Auto, HiDream, Krea2Raw and Custom, so callers must handle a missing recommendation.
    /// </summary>
    public RecommendedSamplerDefaults? RecommendedDefaults { get; init; }

    public InferenceCompanion? VaeCompanion { get; init; }

    /// <summary>
    /// Empty unless a profile sets it; Auto, DefaultCheckpoint, Custom and both Krea profiles do
    /// not.
    /// </summary>
    public IReadOnlyList<string> PreferredBaseModels { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Given the selected model, yields the text encoders to look for; the default yields none.
    /// Most profiles build new companion instances on each call, and Flux2 uses the model to choose
    /// an encoder size.
    /// </summary>
    public Func<HybridModelFile, IReadOnlyList<InferenceCompanion>> GetEncoderCompanions { get; init; } =
        _ => Array.Empty<InferenceCompanion>();

    /// <summary>
    /// Resolves Custom to a concrete profile by a clip type; any other profile returns itself
    /// unchanged. Example: Custom with "hidream" gives HiDream, with "lumina2" gives ZImageBase
    /// because it precedes ZImageTurbo in All, and with an unknown type stays Custom. The check is
    /// by reference, relying on Custom being one shared instance.
    /// </summary>
    public InferenceWorkflowProfile ForSampling(string clipType)
    {
        if (!ReferenceEquals(this, Custom))
        {
            return this;
        }

        return ForClipType(clipType) ?? Custom;
    }

    public override string ToString()
    {
        return DisplayName;
    }

    public static InferenceWorkflowProfile FromKey(string key)
    {
        // Scans All in order, so an unrecognized key degrades to Auto instead of throwing.
        return All.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)) ?? Auto;
    }

    public static InferenceWorkflowProfile FromLegacyValue(int value)
    {
        // Example: 9 returns QwenImage, 0 returns Auto, and an unassigned number such as 12 also
        // falls back to Auto.
        return All.FirstOrDefault(p => p.LegacyValue == value) ?? Auto;
    }

    public static InferenceWorkflowProfile? ForClipType(string? clipType)
    {
        // Returns null rather than Auto for a null or unmatched clip type. For a shared value it
        // returns the first profile in All order, so "krea2" yields Krea2Turbo, never Krea2Raw.
        return clipType is null
            ? null
            : All.FirstOrDefault(p => p.ClipType == clipType);
    }

    public static InferenceWorkflowProfile Detect(HybridModelFile? model, bool isUnetModel)
    {
        // Non-UNet selections are always treated as full checkpoints, whatever the file is.
        if (!isUnetModel)
            return DefaultCheckpoint;

        // The connected base-model tag is tried first. A blank tag, or one that matches none of
        // the checks below, falls through to the filename tests, so an "SDXL 1.0" tag on a file
        // named flux_dev still yields Flux.
        var baseModel = model?.Local?.ConnectedModelInfo?.BaseModel;
        if (!string.IsNullOrWhiteSpace(baseModel))
        {
            if (baseModel.Equals("ZImageTurbo", StringComparison.OrdinalIgnoreCase))
                return ZImageTurbo;
            if (baseModel.Equals("ZImageBase", StringComparison.OrdinalIgnoreCase))
                return ZImageBase;
            if (baseModel.Equals("Anima", StringComparison.OrdinalIgnoreCase))
                return Anima;
            if (baseModel.StartsWith("Flux.2", StringComparison.OrdinalIgnoreCase))
                return Flux2;
            if (baseModel.StartsWith("Flux.1", StringComparison.OrdinalIgnoreCase))
                return Flux;
            if (baseModel.Equals("HiDream", StringComparison.OrdinalIgnoreCase))
                return HiDream;
            // A prefix test, so both the "Qwen" and "Qwen 2" tags land here.
            if (baseModel.StartsWith("Qwen", StringComparison.OrdinalIgnoreCase))
                return QwenImage;
            if (baseModel.StartsWith("Krea", StringComparison.OrdinalIgnoreCase))
            {
                // One Krea tag covers both variants here, so the path decides:
                // "krea2/raw_v1.safetensors" gives Krea2Raw, and anything without "raw" gives
                // Krea2Turbo.
                var relPath = model?.RelativePath ?? string.Empty;
                return relPath.Contains("raw", StringComparison.OrdinalIgnoreCase)
                    ? Krea2Raw
                    : Krea2Turbo;
            }
            if (baseModel.StartsWith("MOSS", StringComparison.OrdinalIgnoreCase))
                return MossImage;
        }

        // A null model or a missing path becomes an empty name, which matches nothing and ends at
        // DefaultCheckpoint.
        var name = model?.RelativePath ?? string.Empty;
        // Only the Z-Image branch reads this.
        var isTurbo = name.Contains("turbo", StringComparison.OrdinalIgnoreCase);

        if (name.Contains("z_image", StringComparison.OrdinalIgnoreCase)
            || name.Contains("z-image", StringComparison.OrdinalIgnoreCase)
            || name.Contains("zimage", StringComparison.OrdinalIgnoreCase))
        {
            // Example: "z_image_turbo_bf16.safetensors" gives ZImageTurbo, and
            // "zimage-base.safetensors" gives ZImageBase.
            return isTurbo ? ZImageTurbo : ZImageBase;
        }

        // Must precede the plain "flux" test, since every Flux.2 spelling here also contains
        // "flux".
        if (name.Contains("flux2", StringComparison.OrdinalIgnoreCase)
            || name.Contains("flux-2", StringComparison.OrdinalIgnoreCase)
            || name.Contains("flux_2", StringComparison.OrdinalIgnoreCase))
            return Flux2;
        if (name.Contains("flux", StringComparison.OrdinalIgnoreCase))
            return Flux;
        // Uses a letter-boundary regex instead of Contains, so names such as "animagine" or
        // "animal" do not count as Anima.
        if (IsAnimaName(name))
            return Anima;
        if (name.Contains("hidream", StringComparison.OrdinalIgnoreCase))
            return HiDream;
        if (name.Contains("qwen_image", StringComparison.OrdinalIgnoreCase)
            || name.Contains("qwen-image", StringComparison.OrdinalIgnoreCase)
            || name.Contains("qwenimage", StringComparison.OrdinalIgnoreCase))
            return QwenImage;
        // Only these three spellings count; "krea 2" with a space falls through to the later
        // checks.
        if (name.Contains("krea2", StringComparison.OrdinalIgnoreCase)
            || name.Contains("krea-2", StringComparison.OrdinalIgnoreCase)
            || name.Contains("krea_2", StringComparison.OrdinalIgnoreCase))
        {
            return name.Contains("raw", StringComparison.OrdinalIgnoreCase)
                ? Krea2Raw
                : Krea2Turbo;
        }

        if (MossImageNameRegex().IsMatch(name))
            return MossImage;

        return DefaultCheckpoint;
    }

    private static bool IsAnimaName(string name)
    {
        return AnimaNameRegex().IsMatch(name);
    }

    /// <summary>
    /// Matches "anima" only when no letter sits directly before or after it, so digits, underscores
    /// and separators are allowed: "anima_v1" and "2anima" match, "animated" does not.
    /// </summary>
    [GeneratedRegex(@"(?<![\p{L}])anima(?![\p{L}])", RegexOptions.IgnoreCase)]
    private static partial Regex AnimaNameRegex();

    /// <summary>
    /// Allows at most one separator between the words: "moss_image" and "mossimage" match,
    /// "moss__image" does not.
    /// </summary>
    [GeneratedRegex(@"moss[_ .-]?image", RegexOptions.IgnoreCase)]
    private static partial Regex MossImageNameRegex();

    /// <summary>
    /// Accepts any run of separators between qwen, 3, 5 and 9b, then requires a separator or end of
    /// string. So "qwen3.5_9b.safetensors" matches and "qwen3_5_9bx" does not.
    /// </summary>
    [GeneratedRegex(@"qwen[_ .-]*3[_ .-]*5[_ .-]*9b(?:[_ .-]|$)", RegexOptions.IgnoreCase)]
    private static partial Regex Qwen35_9bEncoderRegex();

    public static bool IsKnownCheckpointBaseModelTag(string baseModel)
    {
        // True when the tag equals, ignoring case, the string value of any CivitBaseModelType
        // except Other and NoneYet; those two never count as known.
        return Enum.GetValues<CivitBaseModelType>()
            .Any(type => type is not (CivitBaseModelType.Other or CivitBaseModelType.NoneYet)
                         && type.GetStringValue().Equals(baseModel, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Requires the exact filename, ignoring case, so a renamed copy such as flux_ae.safetensors is
    /// not recognized. Shared by Flux, both Z-Image profiles and HiDream.
    /// </summary>
    private static InferenceCompanion FluxVaeCompanion { get; } = new(
        "Flux VAE (ae.safetensors)",
        name => name.Equals("ae.safetensors", StringComparison.OrdinalIgnoreCase),
        RemoteModels.FluxVae);

    /// <summary>
    /// A substring test, shared by Anima, QwenImage and both Krea profiles.
    /// </summary>
    private static InferenceCompanion QwenVaeCompanion { get; } = new(
        "Qwen Image VAE",
        name => name.Contains("qwen_image_vae", StringComparison.OrdinalIgnoreCase),
        RemoteModels.QwenImageVae);

    /// <summary>
    /// Shared by Flux2 and MossImage; recognition is delegated to Flux2KleinModelManager.
    /// </summary>
    private static InferenceCompanion Flux2VaeCompanion { get; } = new(
        "Flux.2 VAE",
        Flux2KleinModelManager.IsFlux2Vae,
        RemoteModels.Flux2Vae);

    /// <summary>
    /// Reused by both Z-Image profiles. The file must pass the Klein encoder test and match size
    /// 4b, the same test Flux2 applies when it expects a 4B encoder.
    /// </summary>
    private static InferenceCompanion ZImageEncoderCompanion { get; } = new(
        "Qwen3 4B text encoder",
        name => Flux2KleinModelManager.IsKleinTextEncoder(name) &&
                Flux2KleinModelManager.MatchesEncoderSize(name, "4b"),
        RemoteModels.Qwen3_4bTextEncoder);

    /// <summary>
    /// Accepts qwen, 3, vl and 4b with any run of separators between them and a separator or end
    /// after. It rejects names containing minimax, so "qwen3_vl_4b_fp8.safetensors" qualifies.
    /// </summary>
    private static InferenceCompanion Krea2EncoderCompanion { get; } = new(
        "Qwen3-VL 4B text encoder",
        name => Regex.IsMatch(name, @"qwen[_ .-]*3[_ .-]*vl[_ .-]*4b(?:[_ .-]|$)", RegexOptions.IgnoreCase)
                && !name.Contains("minimax", StringComparison.OrdinalIgnoreCase),
        RemoteModels.Qwen3Vl4bTextEncoder);

    /// <summary>
    /// The only profile with both loader flags explicitly false. Detect returns it for non-UNet
    /// models and when nothing else matches.
    /// </summary>
    public static InferenceWorkflowProfile DefaultCheckpoint { get; } =
        new()
        {
            Key = "DefaultCheckpoint",
            DisplayName = "Default / Checkpoint",
            LegacyValue = 1,
            UsesStandaloneLoader = false,
            RequiresStandaloneFile = false,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.EulerAncestral, ComfyScheduler.Normal, 30, 5.0)
        };

    /// <summary>
    /// Its T5 test accepts t5xxl and t5-xxl but not other spellings such as t5_xxl.
    /// </summary>
    public static InferenceWorkflowProfile Flux { get; } =
        new()
        {
            Key = "Flux",
            DisplayName = "Flux",
            LegacyValue = 2,
            ClipType = "flux",
            UsesStandaloneLoader = true,
            Latent = LatentType.Sd3,
            UsesFluxGuidance = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.Euler, ComfyScheduler.Simple, 20, 3.5),
            PreferredBaseModels = ["Flux.1"],
            GetEncoderCompanions = _ =>
            [
                new InferenceCompanion(
                    "CLIP-L text encoder",
                    name => name.Contains("clip_l", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.ClipLTextEncoder),
                new InferenceCompanion(
                    "T5-XXL text encoder",
                    name => name.Contains("t5xxl", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("t5-xxl", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.T5XxlFp8ScaledTextEncoder)
            ],
            VaeCompanion = FluxVaeCompanion
        };

    public static InferenceWorkflowProfile Flux2 { get; } =
        new()
        {
            Key = "Flux2",
            DisplayName = "Flux.2",
            LegacyValue = 3,
            ClipType = "flux2",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Flux2,
            UsesFlux2Scheduler = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(
                ComfySampler.Euler,
                ComfyScheduler.Normal,
                20,
                5.0,
                Notes: "Euler / Flux2Scheduler / 20 steps / CFG 5"),
            PreferredBaseModels = ["Flux.2"],
            GetEncoderCompanions = unetModel =>
            {
                // A null model falls back to 4b; otherwise Flux2KleinModelManager derives the size
                // from the UNet. Only "8b" switches the label and download to the 8B encoder,
                // while the filename test always uses the derived size.
                var encoderSize = unetModel is null
                    ? "4b"
                    : Flux2KleinModelManager.GetExpectedEncoderSize(unetModel);
                return
                [
                    new InferenceCompanion(
                        encoderSize == "8b" ? "Qwen3 8B text encoder" : "Qwen3 4B text encoder",
                        name => Flux2KleinModelManager.IsKleinTextEncoder(name)
                                && Flux2KleinModelManager.MatchesEncoderSize(name, encoderSize),
                        encoderSize == "8b"
                            ? RemoteModels.Qwen3_8bTextEncoder
                            : RemoteModels.Qwen3_4bTextEncoder)
                ];
            },
            VaeCompanion = Flux2VaeCompanion
        };

    /// <summary>
    /// Same encoder, VAE and clip type as ZImageTurbo. The two differ in key, legacy value,
    /// base-model tag, and recommended steps and CFG: 30 at 4.0 versus 8 at 1.0.
    /// </summary>
    public static InferenceWorkflowProfile ZImageBase { get; } =
        new()
        {
            Key = "ZImageBase",
            DisplayName = "Z-Image Base",
            LegacyValue = 4,
            ClipType = "lumina2",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            UsesAuraFlowShift = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.ResMultistep, ComfyScheduler.Simple, 30, 4.0),
            PreferredBaseModels = ["ZImageBase"],
            GetEncoderCompanions = _ => [ZImageEncoderCompanion],
            VaeCompanion = FluxVaeCompanion
        };

    public static InferenceWorkflowProfile ZImageTurbo { get; } =
        new()
        {
            Key = "ZImageTurbo",
            DisplayName = "Z-Image Turbo",
            LegacyValue = 5,
            ClipType = "lumina2",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            UsesAuraFlowShift = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.ResMultistep, ComfyScheduler.Simple, 8, 1.0),
            PreferredBaseModels = ["ZImageTurbo"],
            GetEncoderCompanions = _ => [ZImageEncoderCompanion],
            VaeCompanion = FluxVaeCompanion
        };

    /// <summary>
    /// Uses the stable_diffusion clip type with a Qwen3 0.6B encoder and the Qwen VAE, and leaves
    /// Latent at its default.
    /// </summary>
    public static InferenceWorkflowProfile Anima { get; } =
        new()
        {
            Key = "Anima",
            DisplayName = "Anima",
            LegacyValue = 6,
            ClipType = "stable_diffusion",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.ErSde, ComfyScheduler.Simple, 30, 4.0),
            PreferredBaseModels = ["Anima"],
            GetEncoderCompanions = _ =>
            [
                new InferenceCompanion(
                    "Qwen3 0.6B text encoder",
                    name => name.Contains("qwen_3_06b", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("qwen3_06b", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("qwen_3_0.6b", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.Qwen3_06bBaseTextEncoder)
            ],
            VaeCompanion = QwenVaeCompanion
        };

    /// <summary>
    /// Needs four separate text encoders. Its Llama test accepts any name containing llama.
    /// </summary>
    public static InferenceWorkflowProfile HiDream { get; } =
        new()
        {
            Key = "HiDream",
            DisplayName = "HiDream",
            LegacyValue = 7,
            ClipType = "hidream",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            UsesSd3ModelSamplingShift = true,
            PreferredBaseModels = ["HiDream"],
            GetEncoderCompanions = _ =>
            [
                new InferenceCompanion(
                    "CLIP-L text encoder",
                    name => name.Contains("clip_l", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.ClipLHiDreamTextEncoder),
                new InferenceCompanion(
                    "CLIP-G text encoder",
                    name => name.Contains("clip_g", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.ClipGHiDreamTextEncoder),
                new InferenceCompanion(
                    "T5-XXL text encoder",
                    name => name.Contains("t5xxl", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("t5-xxl", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.T5XxlFp8ScaledTextEncoder),
                new InferenceCompanion(
                    "Llama 3.1 8B text encoder",
                    name => name.Contains("llama", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.Llama31_8bInstructTextEncoder)
            ],
            VaeCompanion = FluxVaeCompanion
        };

    /// <summary>
    /// Has no clip type or companions of its own. ForSampling swaps it for the profile matching the
    /// clip type it is given.
    /// </summary>
    public static InferenceWorkflowProfile Custom { get; } =
        new()
        {
            Key = "Custom",
            DisplayName = "Custom",
            LegacyValue = 8,
            Latent = LatentType.Sd3
        };

    /// <summary>
    /// The only profile whose recommended defaults carry an explicit shift, 3.1, alongside the
    /// AuraFlow shift flag.
    /// </summary>
    public static InferenceWorkflowProfile QwenImage { get; } =
        new()
        {
            Key = "QwenImage",
            DisplayName = "Qwen Image",
            LegacyValue = 9,
            ClipType = "qwen_image",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            UsesAuraFlowShift = true,
            RecommendedDefaults = new RecommendedSamplerDefaults(
                ComfySampler.Euler,
                ComfyScheduler.Simple,
                50,
                4.0,
                Shift: 3.1),
            PreferredBaseModels = ["Qwen", "Qwen 2"],
            GetEncoderCompanions = _ =>
            [
                new InferenceCompanion(
                    "Qwen2.5-VL 7B text encoder",
                    name => name.Contains("qwen_2.5_vl", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("qwen2.5_vl", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("qwen2.5-vl", StringComparison.OrdinalIgnoreCase)
                            || name.Contains("qwen_2_5_vl", StringComparison.OrdinalIgnoreCase),
                    RemoteModels.Qwen25Vl7bTextEncoder)
            ],
            VaeCompanion = QwenVaeCompanion
        };

    public static InferenceWorkflowProfile Krea2Turbo { get; } =
        new()
        {
            Key = "Krea2Turbo",
            DisplayName = "Krea 2 Turbo",
            LegacyValue = 10,
            ClipType = "krea2",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.Euler, ComfyScheduler.Simple, 8, 1.0),
            GetEncoderCompanions = _ => [Krea2EncoderCompanion],
            VaeCompanion = QwenVaeCompanion
        };

    /// <summary>
    /// Shares clip type, encoder and VAE with Krea2Turbo but has no recommended defaults. Turbo
    /// comes first in All, so ForClipType("krea2") never returns this one.
    /// </summary>
    public static InferenceWorkflowProfile Krea2Raw { get; } =
        new()
        {
            Key = "Krea2Raw",
            DisplayName = "Krea 2 Raw",
            LegacyValue = 11,
            ClipType = "krea2",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Sd3,
            GetEncoderCompanions = _ => [Krea2EncoderCompanion],
            VaeCompanion = QwenVaeCompanion
        };

    /// <summary>
    /// Has no LegacyValue, so it can be reached through FromKey, Detect or ForClipType, but never
    /// through FromLegacyValue.
    /// </summary>
    public static InferenceWorkflowProfile MossImage { get; } =
        new()
        {
            Key = "MossImage",
            DisplayName = "MOSS Image",
            ClipType = "moss_image",
            UsesStandaloneLoader = true,
            RequiresStandaloneFile = true,
            Latent = LatentType.Flux2,
            RecommendedDefaults = new RecommendedSamplerDefaults(ComfySampler.ErSde, ComfyScheduler.Simple, 25, 2.5),
            PreferredBaseModels = ["MOSS Image"],
            GetEncoderCompanions = _ =>
            [
                new InferenceCompanion(
                    "Qwen3.5 9B text encoder",
                    name => Qwen35_9bEncoderRegex().IsMatch(name),
                    RemoteModels.Qwen35_9bTextEncoder)
            ],
            VaeCompanion = Flux2VaeCompanion
        };

    /// <summary>
    /// Order matters: lookups take the first match, so Auto sits first, and profiles sharing a clip
    /// type resolve to the earlier entry. Declared last so every listed profile is already
    /// initialized; if it were moved above a profile, that entry would be null.
    /// </summary>
    public static IReadOnlyList<InferenceWorkflowProfile> All { get; } =
    [
        Auto,
        DefaultCheckpoint,
        Flux,
        Flux2,
        ZImageBase,
        ZImageTurbo,
        Anima,
        HiDream,
        QwenImage,
        Krea2Turbo,
        Krea2Raw,
        MossImage,
        Custom
    ];
}
