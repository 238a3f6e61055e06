namespace StabilityMatrix.Core.Models.Database;

/// <summary>
/// A model file of the data folder with the site model it came from.
/// </summary>
public record LocalModelFile
{
    public required string RelativePath { get; init; }

    public ConnectedModelInfo? ConnectedModelInfo { get; init; }
}
