namespace StabilityMatrix.Core.Models.Database;

/// <summary>
/// A commit of a package's repository.
/// </summary>
public record GitCommit(string Sha, string? Message = null, DateTimeOffset? Date = null);
