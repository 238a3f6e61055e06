using System.Text.RegularExpressions;

namespace StabilityMatrix.Core.Python;

/// <summary>
/// A requirement as pip takes it: a package name, optionally a constraint and a version ("torch==2.1.0").
/// </summary>
public partial record PipPackageSpecifier(string Name, string? Constraint = null, string? Version = null)
{
    /// <summary>
    /// The version constraints pip knows, as a requirement's operator.
    /// </summary>
    public static IReadOnlyList<string> ConstraintOptions { get; } = ["==", "~=", ">=", "<=", ">", "<", "!="];

    public override string ToString() =>
        string.IsNullOrWhiteSpace(Version) ? Name : $"{Name}{(string.IsNullOrEmpty(Constraint) ? "==" : Constraint)}{Version}";

    /// <summary>
    /// The package name a requirement line starts with, as pip compares names (lower case, runs of
    /// '-', '_' and '.' as one '-'); null for a line that names none (option, comment).
    /// </summary>
    public static string? NormalizedName(string requirement) =>
        NameRegex().Match(requirement) is { Success: true } match
            ? SeparatorsRegex().Replace(match.Groups[1].Value, "-").ToLowerInvariant()
            : null;

    [GeneratedRegex(@"^\s*([A-Za-z0-9][A-Za-z0-9._-]*)")]
    private static partial Regex NameRegex();

    [GeneratedRegex("[-_.]+")]
    private static partial Regex SeparatorsRegex();
}
