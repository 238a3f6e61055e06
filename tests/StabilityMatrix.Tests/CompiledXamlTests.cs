/*
 * Checks that the app's resource dictionary, loaded by the headless Avalonia app, holds working
 * objects under fixed keys: a toggle-button theme based on the expander's theme with a single text
 * setter, an icon source, and an items-panel template. Each resource is looked up through Find,
 * which throws for a missing key rather than returning null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Tests;

public class CompiledXamlTests
{
    // The XAML compiler emits a type of the builders' name too, so the keys are written out.
    private static object Find(string key) =>
        Application.Current!.TryGetResource(key, null, out var value) ? value! : throw new KeyNotFoundException(key);

    [AvaloniaFact]
    public void AppResources_HoldWhatTheBuildersMake()
    {
        var theme = Assert.IsType<ControlTheme>(Find("ChevronRightToggleButtonTheme"));
        Assert.Equal(typeof(ToggleButton), theme.TargetType);
        // Same asserts that BasedOn is the very theme instance stored under the expander key, not
        // an equal copy.
        Assert.Same(Find("ExpanderToggleButtonTheme"), theme.BasedOn);
        var setter = Assert.IsType<Setter>(Assert.IsType<Style>(Assert.Single(theme.Children)).Setters.Single());
        Assert.Equal(TextBlock.TextProperty, setter.Property);
        Assert.Equal(Find("ExpanderChevronRightGlyph"), setter.Value);

        // Each use gets its own icon source.
        var icon = Assert.IsType<SymbolIconSource>(Find("CheckmarkIconSource"));
        Assert.Equal(Symbol.Checkmark, icon.Symbol);
        Assert.NotSame(icon, Find("CheckmarkIconSource"));

        var panels = Assert.IsAssignableFrom<ITemplate<Panel?>>(Find("VirtualizingItemsPanel"));
        // Building the template must yield a VirtualizingStackPanel.
        Assert.IsType<VirtualizingStackPanel>(panels.Build());
    }
}
