namespace StabilityMatrix.Core.Models.Api.CivArchive;

/// <summary>
/// A place a model file downloads from: the host's name, the file's name there and its URL.
/// </summary>
public class CivArchiveFileMirror
{
    public string Name { get; init; } = "";
    public string? FileName { get; init; }
    public string Url { get; init; } = "";
}
