using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.LaunchOptions;

/// <summary>
/// A package's launch option in the options dialog: its name, its kind and the flags it sets.
/// </summary>
public class LaunchOptionCard
{
    public required string Name { get; init; }

    public LaunchOptionType Type { get; init; }

    public required IReadOnlyList<LaunchOptionDefinition> Options { get; init; }

    /// <summary>
    /// On/off flags of which only one may be set (shown as radio buttons, not check boxes).
    /// </summary>
    public bool IsExclusive => Type == LaunchOptionType.Bool && Options.Count > 1;
}
