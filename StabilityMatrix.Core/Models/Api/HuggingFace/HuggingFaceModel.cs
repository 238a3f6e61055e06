using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.HuggingFace;

/// <summary>
/// One model repository of a search result.
/// </summary>
public record HuggingFaceModel
{
    /// <summary>
    /// The repository, "owner/name".
    /// </summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("author")]
    public string? Author { get; init; }

    [JsonPropertyName("pipeline_tag")]
    public string? PipelineTag { get; init; }

    [JsonPropertyName("library_name")]
    public string? LibraryName { get; init; }

    [JsonPropertyName("downloads")]
    public long Downloads { get; init; }

    [JsonPropertyName("likes")]
    public long Likes { get; init; }

    [JsonPropertyName("lastModified")]
    public DateTimeOffset? LastModified { get; init; }

    /// <summary>
    /// The repository's name without its owner.
    /// </summary>
    [JsonIgnore]
    public string Name => Id[(Id.IndexOf('/') + 1)..];
}
