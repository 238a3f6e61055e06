/*
 * Checks how InferenceWorkflowProfile finds a profile and picks one for a model. Profiles are
 * looked up by string key or by numeric legacy value, and unknown inputs fall back to Auto. A JSON
 * round trip gives back the same instance. Detection uses models built by Model: the base-model
 * tag in the connected info is checked first, then the file path. Encoder and VAE companions are
 * matched by file name.
 */
using System.Text.Json;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Database;

namespace StabilityMatrix.Tests;

public class InferenceWorkflowProfileTests
{
    /// <summary>
    /// Uses the same path as both full and relative path. A null baseModel leaves the connected
    /// info without a tag, so Detect can only go by the path.
    /// </summary>
    private static HybridModelFile Model(string path, string? baseModel = null) =>
        new()
        {
            RelativePath = path,
            Local = new LocalModelFile { FullPath = path, RelativePath = path, ConnectedModelInfo = new ConnectedModelInfo { BaseModel = baseModel } },
        };

    [Fact]
    public void FromKeyAndLegacyValue_FindTheProfile_UnknownOnesFallBackToAuto_AndJsonKeepsIt()
    {
        // Assert.Same rather than Equal, because each lookup must return the shared profile
        // instance itself.
        Assert.Same(InferenceWorkflowProfile.Flux2, InferenceWorkflowProfile.FromKey("flux2"));
        Assert.Same(InferenceWorkflowProfile.Auto, InferenceWorkflowProfile.FromKey("nothing"));
        Assert.Same(InferenceWorkflowProfile.QwenImage, InferenceWorkflowProfile.FromLegacyValue(9));
        Assert.Same(InferenceWorkflowProfile.Auto, InferenceWorkflowProfile.FromLegacyValue(99));
        Assert.Same(InferenceWorkflowProfile.HiDream, JsonSerializer.Deserialize<InferenceWorkflowProfile>(JsonSerializer.Serialize(InferenceWorkflowProfile.HiDream)));
        // A bare number in the JSON is read as a legacy value, here 6 for Anima. Profiles
        // therefore load from the old numeric form as well as from their own serialized form.
        Assert.Same(InferenceWorkflowProfile.Anima, JsonSerializer.Deserialize<InferenceWorkflowProfile>("6"));
    }

    /// <summary>
    /// The same "Krea 2" tag gives Krea2Raw only under a raw folder, and Krea2Turbo otherwise.
    /// "animagine" starts like "anima" but must still come out as a plain checkpoint.
    /// </summary>
    [Theory]
    [InlineData("unet/model.safetensors", "Flux.2 Klein", "Flux2")]
    [InlineData("unet/model.safetensors", "Krea 2", "Krea2Turbo")]
    [InlineData("unet/raw/model.safetensors", "Krea 2", "Krea2Raw")]
    [InlineData("flux-2-klein-4b.safetensors", null, "Flux2")]
    [InlineData("flux1-dev.safetensors", null, "Flux")]
    [InlineData("z_image_turbo_bf16.safetensors", null, "ZImageTurbo")]
    [InlineData("anima_v1.safetensors", null, "Anima")]
    [InlineData("animagine-xl.safetensors", null, "DefaultCheckpoint")]
    [InlineData("moss_image.safetensors", null, "MossImage")]
    public void Detect_ByBaseModelTagFirst_ThenByPath(string path, string? baseModel, string key) =>
        Assert.Equal(key, InferenceWorkflowProfile.Detect(Model(path, baseModel), isUnetModel: true).Key);

    [Fact]
    public void Detect_NonUnetModelIsACheckpoint_AndFlux2EncoderFollowsTheModelSize()
    {
        // The same flux1 name that gives Flux as a unet gives DefaultCheckpoint here, so the
        // isUnetModel flag decides before the path does.
        Assert.Same(InferenceWorkflowProfile.DefaultCheckpoint, InferenceWorkflowProfile.Detect(Model("flux1-dev.safetensors"), isUnetModel: false));
        // The "9b" in the model name selects the 8B encoder. Exactly one companion is offered, and
        // the 4B file must not match it.
        var companion = Assert.Single(InferenceWorkflowProfile.Flux2.GetEncoderCompanions(Model("flux-2-klein-9b.safetensors")));
        Assert.Equal("Qwen3 8B text encoder", companion.DisplayName);
        Assert.True(companion.Matches("qwen_3_8b.safetensors"));
        Assert.False(companion.Matches("qwen_3_4b.safetensors"));
        Assert.True(InferenceWorkflowProfile.Flux.VaeCompanion!.Matches("ae.safetensors"));
    }
}
