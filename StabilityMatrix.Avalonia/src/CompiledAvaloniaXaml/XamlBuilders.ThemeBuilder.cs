/*
 * Builds an Avalonia control theme for ToggleButton that inherits the theme stored under the
 * resource key "ExpanderToggleButtonTheme" and adds one style. That style sets the Text of the
 * TextBlock named "ExpandCollapseChevron" inside the control's template to the
 * "ExpanderChevronRightGlyph" resource. The context from CreateContext holds a stack of parents,
 * pushed and popped around each object being built.
 */
namespace CompiledAvaloniaXaml
{
    public partial class XamlBuilders
    {
        private partial class ThemeBuilder
        {
            public static object BuildToggleButtonTheme(global::System.IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var theme = new global::Avalonia.Styling.ControlTheme();
                // Each PushParent has a matching PopParent in reverse order: the setter at 32, the
                // style at 35 and the theme at 38.
                context.PushParent(theme);
                theme.TargetType = typeof(global::Avalonia.Controls.Primitives.ToggleButton);
                var basedOnResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("ExpanderToggleButtonTheme");
                // The target property is set only for the ProvideValue call and reset to null
                // afterwards.
                context.ProvideTargetProperty = XamlIlHelpers.ControlThemeBasedOnProperty();
                object basedOn = basedOnResource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // If the resource is not a ControlTheme, this cast throws InvalidCastException.
                theme.BasedOn = (global::Avalonia.Styling.ControlTheme)basedOn;
                {
                    var style = new global::Avalonia.Styling.Style();
                    context.PushParent(style);
                    // Reading from inside out, the selector starts at the themed control, enters
                    // its template, filters to TextBlock, then matches the name.
                    style.Selector = Avalonia.Styling.Selectors.Name(Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.TextBlock)), "ExpandCollapseChevron");
                    {
                        var setter = new global::Avalonia.Styling.Setter();
                        context.PushParent(setter);
                        setter.Property = global::Avalonia.Controls.TextBlock.TextProperty;
                        var glyphResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("ExpanderChevronRightGlyph");
                        context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                        object glyph = glyphResource.ProvideValue(context);
                        context.ProvideTargetProperty = null;
                        setter.Value = glyph;
                        context.PopParent();
                        style.Add(setter);
                    }
                    context.PopParent();
                    theme.Add(style);
                }
                context.PopParent();
                return theme;
            }
        }
    }
}
