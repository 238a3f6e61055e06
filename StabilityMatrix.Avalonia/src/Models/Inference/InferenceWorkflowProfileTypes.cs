using System.Text.Json;
using System.Text.Json.Serialization;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models.Api.Comfy;

namespace StabilityMatrix.Avalonia.Models.Inference;

/// <summary>
/// The latent image a workflow profile samples: the default (SD) one, SD3's or Flux.2's.
/// </summary>
public enum LatentType
{
    Default,
    Sd3,
    Flux2,
}

/// <summary>
/// A file a workflow needs beside its model (a text encoder or VAE): how to recognise it among the
/// files present, and where to download it.
/// </summary>
public record InferenceCompanion(string DisplayName, Func<string, bool> Matches, RemoteResource Download);

/// <summary>
/// The sampler settings a workflow profile recommends.
/// </summary>
public record RecommendedSamplerDefaults(
    ComfySampler Sampler,
    ComfyScheduler Scheduler,
    int Steps,
    double Cfg,
    string? Notes = null,
    double? Shift = null
);

/// <summary>
/// A profile is saved as its key; older settings saved its number, which is read too.
/// </summary>
public class InferenceWorkflowProfileJsonConverter : JsonConverter<InferenceWorkflowProfile>
{
    public override InferenceWorkflowProfile Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.Number
            ? InferenceWorkflowProfile.FromLegacyValue(reader.GetInt32())
            : InferenceWorkflowProfile.FromKey(reader.GetString() ?? "");

    public override void Write(Utf8JsonWriter writer, InferenceWorkflowProfile value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.Key);
}
