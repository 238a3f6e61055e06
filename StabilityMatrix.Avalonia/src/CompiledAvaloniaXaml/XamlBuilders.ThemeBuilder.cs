namespace CompiledAvaloniaXaml
{
    public partial class XamlBuilders
    {
        private partial class ThemeBuilder
        {
            /// <summary>
            /// Builds a ToggleButton control theme that inherits ExpanderToggleButtonTheme and only
            /// overrides the chevron glyph text; returns the theme, not a control.
            /// </summary>
            public static object BuildToggleButtonTheme(global::System.IServiceProvider prov)
            {
                XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __context = CreateContext(prov);
                global::Avalonia.Styling.ControlTheme __13;
                var __15 = __13 = new global::Avalonia.Styling.ControlTheme();
                __context.PushParent(__15);
                __15.TargetType = typeof(global::Avalonia.Controls.Primitives.ToggleButton);
                var __11 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("ExpanderToggleButtonTheme");
                // StaticResource lookup needs the target property set during ProvideValue and
                // cleared afterwards, so the next extension sees no stale target.
                __context.ProvideTargetProperty = XamlIlHelpers.ControlThemeBasedOnProperty();
                object __12 = __11.ProvideValue(__context);
                __context.ProvideTargetProperty = null;
                // The cast throws if the resource resolves to anything other than a ControlTheme.
                __15.BasedOn = (global::Avalonia.Styling.ControlTheme)__12;
                {
                    global::Avalonia.Styling.Style __16;
                    var __17 = __16 = new global::Avalonia.Styling.Style();
                    // The parent stack must be pushed before resolving nested resources and popped
                    // in reverse order, or lookups walk the wrong scope.
                    __context.PushParent(__17);
                    // Matches only a TextBlock named ExpandCollapseChevron inside this button's
                    // own template, not elsewhere in the tree.
                    __17.Selector = Avalonia.Styling.Selectors.Name(Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Nesting(null)), typeof(global::Avalonia.Controls.TextBlock)), "ExpandCollapseChevron");
                    {
                        global::Avalonia.Styling.Setter __18;
                        var __19 = __18 = new global::Avalonia.Styling.Setter();
                        __context.PushParent(__19);
                        __19.Property = global::Avalonia.Controls.TextBlock.TextProperty;
                        var __20 = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("ExpanderChevronRightGlyph");
                        __context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                        object __21 = __20.ProvideValue(__context);
                        __context.ProvideTargetProperty = null;
                        __19.Value = __21;
                        __context.PopParent();
                        __17.Add(__18);
                    }
                    __context.PopParent();
                    __15.Add(__16);
                }
                __context.PopParent();
                return __13;
            }
        }
    }
}
