/*
 * Builds a FluentAvalonia symbol icon source showing a checkmark, with warning 1591 (missing XML
 * documentation) suppressed for the public builder class.
 */
#pragma warning disable 1591

using System;
using System.ComponentModel;

namespace CompiledAvaloniaXaml;

[EditorBrowsable(EditorBrowsableState.Never)]
public partial class XamlBuilders
{
    private partial class SymbolIconClosure
    {
        public static object CreateSymbolIconSource(IServiceProvider serviceProvider)
        {
            // Each call creates a new instance, so separate calls get separate objects.
            return new FluentAvalonia.UI.Controls.SymbolIconSource { Symbol = FluentAvalonia.UI.Controls.Symbol.Checkmark };
        }
    }
}
#pragma warning restore 1591
