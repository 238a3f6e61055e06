namespace StabilityMatrix.Core.Models;

/// <summary>
/// A model as inference offers it: a file the server lists, by its path relative to its models
/// folder, with the local file where the data folder holds it.
/// </summary>
public record HybridModelFile
{
    public required string RelativePath { get; init; }

    public LocalModelFile? Local { get; init; }

    public string FileName => Path.GetFileName(RelativePath);

    public static HybridModelFile FromRemote(string relativePath) => new() { RelativePath = relativePath };
}
