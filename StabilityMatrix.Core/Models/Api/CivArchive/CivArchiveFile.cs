using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.CivArchive;

/// <summary>
/// A file of a model version, with the mirrors it downloads from.
/// </summary>
public class CivArchiveFile
{
    public string Name { get; init; } = "";
    public string? Sha256 { get; init; }
    public long Size { get; init; }

    /// <summary>
    /// "SafeTensor", "PickleTensor", ...
    /// </summary>
    public string? Format { get; init; }
    public bool IsPrimary { get; init; }
    public List<CivArchiveFileMirror> Mirrors { get; init; } = [];

    [JsonIgnore]
    public bool HasSize => Size > 0;

    [JsonIgnore]
    public string FormattedSize =>
        Size >= 1 << 30 ? $"{Size / (double)(1 << 30):0.##} GB"
        : Size >= 1 << 20 ? $"{Size / (double)(1 << 20):0.##} MB"
        : Size >= 1 << 10 ? $"{Size / 1024d:0.##} KB"
        : $"{Size} B";
}
