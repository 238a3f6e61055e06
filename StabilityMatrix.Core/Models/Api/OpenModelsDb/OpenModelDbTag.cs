using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.OpenModelsDb;

/// <summary>
/// A tag of OpenModelDB (tags.json, keyed by id).
/// </summary>
public record OpenModelDbTag
{
    [JsonPropertyName("name")]
    public required string TagName { get; init; }
}
