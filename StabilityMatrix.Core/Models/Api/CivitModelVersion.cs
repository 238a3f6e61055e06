using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api;

/// <summary>
/// One version of a CivitAI model: its files and example images.
/// </summary>
public record CivitModelVersion
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("modelId")]
    public int ModelId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("baseModel")]
    public string? BaseModel { get; init; }

    [JsonPropertyName("publishedAt")]
    public DateTimeOffset? PublishedAt { get; init; }

    /// <summary>
    /// Set while the version is in early access (downloads then need a purchase on the site).
    /// </summary>
    [JsonPropertyName("earlyAccessEndsAt")]
    public DateTimeOffset? EarlyAccessEndsAt { get; init; }

    [JsonPropertyName("trainedWords")]
    public List<string> TrainedWords { get; init; } = [];

    [JsonPropertyName("stats")]
    public CivitStats Stats { get; init; } = new();

    [JsonPropertyName("files")]
    public List<CivitFile> Files { get; init; } = [];

    [JsonPropertyName("images")]
    public List<CivitImage> Images { get; init; } = [];

    /// <summary>
    /// The primary file's size as text.
    /// </summary>
    [JsonIgnore]
    public string FileSize => (Files.FirstOrDefault(f => f.Primary) ?? Files.FirstOrDefault())?.FullFilesSize ?? "";
}

public record CivitImage
{
    [JsonPropertyName("url")]
    public required string Url { get; init; }

    [JsonPropertyName("width")]
    public int Width { get; init; }

    [JsonPropertyName("height")]
    public int Height { get; init; }
}
