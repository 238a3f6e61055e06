using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.ViewModels.LaunchOptions;

/// <summary>
/// One flag of a launch option card as the options dialog edits it.
/// </summary>
public partial class LaunchOptionDefinition : ObservableObject
{
    /// <summary>
    /// The flag, e.g. "--port".
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// What the package uses when the flag is not given.
    /// </summary>
    public object? DefaultValue { get; init; }

    /// <summary>
    /// The flag's value: null when not set, else a bool, whole number or text.
    /// </summary>
    [ObservableProperty]
    private object? optionValue;

    /// <summary>
    /// The radio group of a one-of-several card: the card's name.
    /// </summary>
    public string? GroupName { get; init; }
}
