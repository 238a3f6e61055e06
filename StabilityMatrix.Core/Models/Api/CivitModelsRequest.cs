namespace StabilityMatrix.Core.Models.Api;

/// <summary>
/// The filters of a models query; those left null do not filter.
/// </summary>
public record CivitModelsRequest
{
    public string? Query { get; init; }

    /// <summary>
    /// Model types, e.g. "Checkpoint", "LORA".
    /// </summary>
    public IReadOnlyList<string>? Types { get; init; }

    /// <summary>
    /// Base models of a version, e.g. "SD 1.5", "SDXL 1.0".
    /// </summary>
    public IReadOnlyList<string>? BaseModels { get; init; }

    public IReadOnlyList<int>? Ids { get; init; }

    /// <summary>
    /// "Highest Rated", "Most Downloaded" or "Newest".
    /// </summary>
    public string? Sort { get; init; }

    public bool? Nsfw { get; init; }

    public int Limit { get; init; } = 20;

    public int Page { get; init; } = 1;
}
