using System.Globalization;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api;

/// <summary>
/// A file of a model version: the model itself ("Model", "Pruned Model"), a "VAE", a "Config", ...
/// </summary>
public record CivitFile
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("type")]
    public string Type { get; init; } = "Model";

    [JsonPropertyName("sizeKB")]
    public double SizeKb { get; init; }

    [JsonPropertyName("primary")]
    public bool Primary { get; init; }

    [JsonPropertyName("metadata")]
    public CivitFileMetadata Metadata { get; init; } = new();

    /// <summary>
    /// By kind: "SHA256", "BLAKE3", "AutoV2", ...
    /// </summary>
    [JsonPropertyName("hashes")]
    public Dictionary<string, string> Hashes { get; init; } = [];

    [JsonPropertyName("downloadUrl")]
    public required Uri DownloadUrl { get; init; }

    [JsonIgnore]
    public bool IsModel => Type is "Model" or "Pruned Model";

    [JsonIgnore]
    public bool IsPruned => Type == "Pruned Model" || Metadata.Size == "pruned";

    /// <summary>
    /// The name with the precision and size that tell apart the files of one version.
    /// </summary>
    [JsonIgnore]
    public string DisplayName =>
        string.Join(" ", new[] { Metadata.Fp, Metadata.Size }.OfType<string>()) is { Length: > 0 } variant
            ? $"{Name} ({variant})"
            : Name;

    [JsonIgnore]
    public string FullFilesSize => FormatSize(SizeKb);

    /// <summary>
    /// A size in kilobytes as a short text in the fitting unit, e.g. 2048 → "2 MB".
    /// </summary>
    public static string FormatSize(double kiloBytes)
    {
        string[] units = ["KB", "MB", "GB", "TB"];
        var unit = 0;
        while (kiloBytes >= 1024 && unit < units.Length - 1)
        {
            kiloBytes /= 1024;
            unit++;
        }
        return kiloBytes.ToString("0.##", CultureInfo.CurrentCulture) + " " + units[unit];
    }
}

public record CivitFileMetadata
{
    /// <summary>
    /// The precision: "fp16", "fp32", "bf16", ...
    /// </summary>
    [JsonPropertyName("fp")]
    public string? Fp { get; init; }

    /// <summary>
    /// "pruned" or "full".
    /// </summary>
    [JsonPropertyName("size")]
    public string? Size { get; init; }

    /// <summary>
    /// "SafeTensor", "PickleTensor", ...
    /// </summary>
    [JsonPropertyName("format")]
    public string? Format { get; init; }
}
