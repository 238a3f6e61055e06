/*
 * Loads the XAML resource that Source points to and returns the loaded object, resolving a
 * relative Source against the base URI of the markup using the extension.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Metadata;
namespace Avalonia.MarkupExtension;
public class LoadExtension
{
    [ConstructorArgument("source")] 
    public Uri Source { get; set; }

    public LoadExtension() {}
    public LoadExtension(Uri source)
    {
        Source = source;
    }

    public object? ProvideValue(IServiceProvider serviceProvider)
    {
        // Returns null without loading anything when the service provider offers no IUriContext or
        // Source was never set.
        if (serviceProvider.GetService(typeof(IUriContext)) is IUriContext uriContext && Source is not null)
        {
            return AvaloniaXamlLoader.Load(Source, uriContext.BaseUri);
        }

        return null;
    }
}
