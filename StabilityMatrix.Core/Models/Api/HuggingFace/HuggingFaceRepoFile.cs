using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api.HuggingFace;

/// <summary>
/// One entry of a repository's file tree: a file or a folder.
/// </summary>
public record HuggingFaceRepoFile
{
    /// <summary>
    /// "file" or "directory".
    /// </summary>
    [JsonPropertyName("type")]
    public required string Type { get; init; }

    /// <summary>
    /// The path from the repository's root, with '/' between folders.
    /// </summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    /// <summary>
    /// The size in bytes (0 for a folder).
    /// </summary>
    [JsonPropertyName("size")]
    public long Size { get; init; }

    [JsonIgnore]
    public bool IsDirectory => Type == "directory";

    /// <summary>
    /// The last part of the path.
    /// </summary>
    [JsonIgnore]
    public string Name => Path[(Path.LastIndexOf('/') + 1)..];

    /// <summary>
    /// The folder part of the path, empty at the root.
    /// </summary>
    [JsonIgnore]
    public string Directory => Path.LastIndexOf('/') is var i and >= 0 ? Path[..i] : "";
}
