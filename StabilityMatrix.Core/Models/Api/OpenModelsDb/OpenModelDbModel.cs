using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.OpenModelsDb;

/// <summary>
/// One model of OpenModelDB's index (the fields the browser and the details dialog show).
/// </summary>
public record OpenModelDbModel
{
    /// <summary>
    /// The model's key in the index, e.g. "4x-Name"; also the last part of its page's address.
    /// </summary>
    [JsonIgnore]
    public string Id { get; init; } = "";

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Ids of the model's tags (see tags.json).
    /// </summary>
    [JsonPropertyName("tags")]
    public List<string> Tags { get; init; } = [];

    /// <summary>
    /// The model's description, in Markdown.
    /// </summary>
    [JsonPropertyName("description")]
    public string? MarkdownDescription { get; init; }

    [JsonPropertyName("date")]
    public DateOnly? Date { get; init; }

    /// <summary>
    /// Id of the model's architecture (see architectures.json).
    /// </summary>
    [JsonPropertyName("architecture")]
    public string? Architecture { get; init; }

    [JsonPropertyName("scale")]
    public int Scale { get; init; }

    [JsonPropertyName("resources")]
    public List<OpenModelDbResource> Resources { get; init; } = [];

    [JsonPropertyName("images")]
    public List<OpenModelDbImage> Images { get; init; } = [];

    [JsonPropertyName("thumbnail")]
    public OpenModelDbImage? Thumbnail { get; init; }
}
