using System.Text.Json;

namespace StabilityMatrix.Core.Models.Api.HuggingFace;

/// <summary>
/// One model of the curated list that the HuggingFace page shows by category.
/// </summary>
public record HuggingfaceItem
{
    /// <summary>
    /// The group the page shows it under.
    /// </summary>
    public required string ModelCategory { get; init; }

    public required string ModelName { get; init; }

    /// <summary>
    /// The repository, "owner/name".
    /// </summary>
    public required string RepositoryPath { get; init; }

    /// <summary>
    /// The files to download, as paths from the repository's root.
    /// </summary>
    public required IReadOnlyList<string> Files { get; init; }

    /// <summary>
    /// The licence's file in the repository.
    /// </summary>
    public string? LicensePath { get; init; }

    /// <summary>
    /// Whether the repository needs a signed-in account to download.
    /// </summary>
    public bool LoginRequired { get; init; }

    /// <summary>
    /// The curated list shipped inside this assembly (HuggingFaceModels.json).
    /// </summary>
    public static IReadOnlyList<HuggingfaceItem> LoadCuratedList()
    {
        using var stream = typeof(HuggingfaceItem).Assembly.GetManifestResourceStream("HuggingFaceModels.json")!;
        return JsonSerializer.Deserialize<List<HuggingfaceItem>>(stream)!;
    }
}
