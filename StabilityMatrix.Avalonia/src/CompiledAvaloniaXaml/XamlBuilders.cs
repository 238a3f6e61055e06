using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace CompiledAvaloniaXaml;

public partial class XamlBuilders
{
    public const string ChevronRightToggleButtonThemeKey = "ChevronRightToggleButtonTheme";
    public const string CheckmarkIconSourceKey = "CheckmarkIconSource";
    public const string VirtualizingItemsPanelKey = "VirtualizingItemsPanel";

    /// <summary>
    /// Fills the dictionary with what the builders make; the icon source is built anew for each
    /// use, the panel for each items control. The builders resolve resources through the
    /// dictionary and the application it is merged into.
    /// </summary>
    public static void FillResourceDictionary(IServiceProvider serviceProvider, ResourceDictionary dictionary)
    {
        var context = CreateContext(serviceProvider);
        if (Application.Current is { } application)
            context.PushParent(application);
        context.PushParent(dictionary);

        dictionary.AddDeferred(ChevronRightToggleButtonThemeKey, _ => ThemeBuilder.BuildToggleButtonTheme(context));
        dictionary.AddNotSharedDeferred(
            CheckmarkIconSourceKey,
            new DeferredContent(() => SymbolIconClosure.CreateSymbolIconSource(context))
        );
        dictionary[VirtualizingItemsPanelKey] = new FuncTemplate<Panel?>(
            () => (Panel)SymbolIconClosure.BuildStackPanel(context)
        );
    }

    private static XamlIlContext.Context<ResourceDictionary> CreateContext(IServiceProvider? serviceProvider) =>
        new(serviceProvider, [XamlIlNamespaceInfo.Provider.Singleton], "avares://StabilityMatrix.Avalonia/App.axaml");

    private class DeferredContent(Func<object> build) : IDeferredContent
    {
        public object? Build(IServiceProvider? serviceProvider) => build();
    }
}
