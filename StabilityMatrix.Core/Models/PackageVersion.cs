namespace StabilityMatrix.Core.Models;

/// <summary>
/// A version a package can be installed at: a release's tag, or a branch's name.
/// </summary>
public record PackageVersion(string TagName, string? ReleaseNotesMarkdown = null, bool IsPrerelease = false);
