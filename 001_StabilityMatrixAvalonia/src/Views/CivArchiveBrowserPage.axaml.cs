using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Core.Models.Api.CivArchive;

namespace StabilityMatrix.Avalonia.Views;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public partial class CivArchiveBrowserPage : UserControlBase
{
    private static ITemplate<Panel?> CreateHorizontalItemsPanel() =>
        new FuncTemplate<Panel?>(() =>
        {
            var panel = new StackPanel();
            // Template priority lets a style or local value on the panel override this horizontal
            // orientation.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        });

    private static KiloFormatterStringConverter CreateKiloFormatterConverter() => new();

    /// <summary>
    /// The item and scope arguments are ignored; each result's view comes from its bound data.
    /// </summary>
    private static IDataTemplate CreateSearchResultTemplate() =>
        new FuncDataTemplate<CivArchiveSearchResult>((_, _) => BuildSearchResultItem());
}
