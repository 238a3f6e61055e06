/*
 * Creates a new VirtualizingStackPanel, records it as the intermediate root of a XAML context
 * built from the given service provider, and returns it initialized.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Platform;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class XamlBuilders
    {
        partial class SymbolIconClosure
        {
            public static object BuildStackPanel(global::System.IServiceProvider serviceProvider)
            {
                global::Avalonia.Controls.VirtualizingStackPanel panel;
                var context = CreateContext(serviceProvider);
                context.IntermediateRoot = panel = new global::Avalonia.Controls.VirtualizingStackPanel();
                // Nothing is set between BeginInit and EndInit, so the returned panel keeps all
                // its default property values.
                panel.BeginInit();
                panel.EndInit();
                return panel;
            }
        }
    }
}
