namespace StabilityMatrix.Core.Python;

public enum PipPackageSpecifierOverrideAction
{
    None,
    Update,
    Remove
}

/// <summary>
/// One of an installed package's pip overrides: a package requirement changed or dropped when pip runs.
/// </summary>
public class PipPackageSpecifierOverride
{
    public PipPackageSpecifierOverrideAction Action { get; set; } = PipPackageSpecifierOverrideAction.Update;

    public string? Name { get; set; }

    public string? Constraint { get; set; }

    public string? Version { get; set; }
}
