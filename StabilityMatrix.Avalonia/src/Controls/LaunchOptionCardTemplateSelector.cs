using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Metadata;
using StabilityMatrix.Avalonia.ViewModels.LaunchOptions;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Shows a launch option card with the template of its kind.
/// </summary>
public class LaunchOptionCardTemplateSelector : IDataTemplate
{
    [Content]
    public Dictionary<LaunchOptionType, IDataTemplate> Templates { get; } = new();

    public bool Match(object? data) => data is LaunchOptionCard;

    public Control? Build(object? param) => param is LaunchOptionCard card ? Templates[card.Type].Build(card) : null;
}
