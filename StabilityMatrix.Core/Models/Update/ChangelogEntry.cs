namespace StabilityMatrix.Core.Models.Update;

/// <summary>
/// The release notes of one version, as Markdown.
/// </summary>
public record ChangelogEntry(Version Version, string Markdown);
