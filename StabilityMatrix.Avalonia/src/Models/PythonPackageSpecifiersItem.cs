using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// A row of the pip overrides grid: what to do with which package, at which constraint and version.
/// </summary>
public class PythonPackageSpecifiersItem
{
    public PipPackageSpecifierOverrideAction Action { get; set; } = PipPackageSpecifierOverrideAction.Update;

    public string? PackageName { get; set; }

    public string? Constraint { get; set; } = "==";

    public string? Version { get; set; }

    public static PythonPackageSpecifiersItem FromOverride(PipPackageSpecifierOverride specifier) =>
        new()
        {
            Action = specifier.Action,
            PackageName = specifier.Name,
            Constraint = specifier.Constraint,
            Version = specifier.Version,
        };

    public PipPackageSpecifierOverride ToOverride() =>
        new()
        {
            Action = Action,
            Name = PackageName?.Trim(),
            Constraint = Constraint,
            Version = Version?.Trim(),
        };
}
