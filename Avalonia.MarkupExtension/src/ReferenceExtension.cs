/*
 * Looks up the object registered under Name in the current markup's name scope and returns it as
 * the extension's value.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
namespace Avalonia.MarkupExtension;
public class ReferenceExtension
{
    [ConstructorArgument("name")] 
    public string? Name { get; set; }
    
    public ReferenceExtension() { }

    public ReferenceExtension(string name)
    {
        Name = name;
    }

    public object? ProvideValue(IServiceProvider serviceProvider)
    {
        // Yields null when the provider offers no INameScope or Name is unset; otherwise the
        // result is whatever Find returns.
        if (serviceProvider.GetService(typeof(INameScope)) is INameScope { } scope && Name is not null)
        {
            return scope.Find(Name);
        }
        return null;
    }
}
