/*
 * One version of a CivArchive model, holding its trained words, the URLs of its sample images and
 * its files.
 */
namespace StabilityMatrix.Core.Models.Api.CivArchive;

public class CivArchiveModelVersion
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? BaseModel { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public List<string> TrainedWords { get; init; } = [];

    /// <summary>
    /// The URLs of the version's sample images.
    /// </summary>
    public List<string> Images { get; init; } = [];
    public List<CivArchiveFile> Files { get; init; } = [];

    /// <summary>
    /// Gives the version's label, e.g. name "v2" with base model "SDXL 1.0" gives "v2 (SDXL 1.0)";
    /// a null base model gives just the name.
    /// </summary>
    public override string ToString() => BaseModel is null ? Name : $"{Name} ({BaseModel})";
}
