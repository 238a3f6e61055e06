using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.OpenModelsDb;

/// <summary>
/// A downloadable file of a model (the checkpoint or one of its conversions).
/// </summary>
public record OpenModelDbResource
{
    /// <summary>
    /// "pytorch", "onnx", ...
    /// </summary>
    [JsonPropertyName("platform")]
    public string? Platform { get; init; }

    /// <summary>
    /// The file's size in bytes.
    /// </summary>
    [JsonPropertyName("size")]
    public long Size { get; init; }

    /// <summary>
    /// Where the file downloads from; mirrors of one file.
    /// </summary>
    [JsonPropertyName("urls")]
    public List<Uri> Urls { get; init; } = [];

    [JsonIgnore]
    public double SizeKiloBytes => Size / 1024.0;

    /// <summary>
    /// The file's name, from its first URL.
    /// </summary>
    [JsonIgnore]
    public string FileName => Urls.Count > 0 ? Uri.UnescapeDataString(Path.GetFileName(Urls[0].AbsolutePath)) : "";
}
