using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.OpenModelsDb;

/// <summary>
/// An example image of a model: "paired" (a low-resolution input and the model's output) or "standalone".
/// </summary>
public record OpenModelDbImage
{
    [JsonPropertyName("url")]
    public Uri? Url { get; init; }

    [JsonPropertyName("SR")]
    public Uri? SR { get; init; }

    [JsonPropertyName("thumbnail")]
    public Uri? Thumbnail { get; init; }

    /// <summary>
    /// The picture to show for it: its thumbnail, else the model's output, else the standalone image.
    /// </summary>
    [JsonIgnore]
    public Uri? PreviewUrl => Thumbnail ?? SR ?? Url;
}
