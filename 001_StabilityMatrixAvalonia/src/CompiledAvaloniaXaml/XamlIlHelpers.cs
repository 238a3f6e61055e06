using Avalonia.Data.Core;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The properties that compiled bindings and markup extensions are provided for.
/// </summary>
public static class XamlIlHelpers
{
    public static IPropertyInfo ControlThemeBasedOnProperty() =>
        new ClrPropertyInfo(
            nameof(ControlTheme.BasedOn),
            o => ((ControlTheme)o).BasedOn,
            (o, v) => ((ControlTheme)o).BasedOn = (ControlTheme?)v,
            typeof(ControlTheme)
        );

    public static IPropertyInfo SetterValueProperty() =>
        new ClrPropertyInfo(nameof(Setter.Value), o => ((Setter)o).Value, (o, v) => ((Setter)o).Value = v, typeof(object));
}
