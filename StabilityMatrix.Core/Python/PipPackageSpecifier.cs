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

    /// <summary>
    /// pip install's arguments for requirement lines (as in requirements.txt) with the package's
    /// overrides applied: an Update replaces its package's requirement (or adds it), a Remove drops it.
    /// Option lines ("--extra-index-url URL") stay as arguments; comments and blank lines go.
    /// </summary>
    public static List<string> ApplyOverrides(
        IEnumerable<string> requirements,
        IEnumerable<PipPackageSpecifierOverride> overrides
    )
    {
        var active = overrides
            .Where(o => o.Action != PipPackageSpecifierOverrideAction.None && !string.IsNullOrWhiteSpace(o.Name))
            .ToList();
        var overridden = active.Select(o => NormalizedName(o.Name!)).ToHashSet();
        var arguments = new List<string>();
        foreach (var line in requirements.Select(l => CommentRegex().Replace(l, "").Trim()).Where(l => l.Length > 0))
        {
            if (line.StartsWith('-'))
                arguments.AddRange(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            else if (!overridden.Contains(NormalizedName(line)))
                arguments.Add(line);
        }
        arguments.AddRange(
            active
                .Where(o => o.Action == PipPackageSpecifierOverrideAction.Update)
                .Select(o => new PipPackageSpecifier(o.Name!.Trim(), o.Constraint, o.Version?.Trim()).ToString())
        );
        return arguments;
    }

    [GeneratedRegex(@"(^|\s)#.*$")]
    private static partial Regex CommentRegex();

    [GeneratedRegex(@"^\s*([A-Za-z0-9][A-Za-z0-9._-]*)")]
    private static partial Regex NameRegex();

    [GeneratedRegex("[-_.]+")]
    private static partial Regex SeparatorsRegex();
}
