using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.OpenModelsDb;

/// <summary>
/// A model architecture of OpenModelDB (architectures.json, keyed by id).
/// </summary>
public record OpenModelDbArchitecture
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
