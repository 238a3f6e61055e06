using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Metadata;
using StabilityMatrix.Avalonia.Models;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Builds the template whose key is the item's template key (the Default one for others).
/// </summary>
public class DataTemplateSelector<TKey> : IDataTemplate
    where TKey : notnull
{
    [Content]
    public Dictionary<TKey, IDataTemplate> Templates { get; } = new();

    public Control? Build(object? param)
    {
        if (param is null)
            return null;
        var key = param is ImageSource source ? (object)source.GetTemplateKey() : null;
        return (key is TKey typed && Templates.TryGetValue(typed, out var template) ? template : Templates.Values.LastOrDefault())?.Build(param);
    }

    public bool Match(object? data) => true;
}
