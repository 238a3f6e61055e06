/*
 * Builds, in code rather than markup, a full-width button for one entry on the details page that
 * opens that entry in the browser through the page's command. The button's content is a
 * three-column grid: a globe icon, then the entry's name with its file name, then a smaller
 * external-link icon. The name and file-name texts bind to the entry, while the command binding
 * reaches back to the page.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using StabilityMatrix.Avalonia.Controls;
using Icon = Projektanker.Icons.Avalonia.Icon;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : UserControlBase
{
    /// <summary>
    /// Builds the per-entry link button; its own DataContext is the entry, so the command is taken
    /// from this page's DataContext and the entry itself is passed as the parameter via an empty
    /// Binding.
    /// </summary>
    private Button BuildOpenInBrowserButton()
    {
        // Because the button stretches and the middle column is Star between two Auto columns, the
        // texts take all spare width and the trailing icon stays pinned to the right edge,
        // whatever the button's width. Setting Source to the page makes the command path resolve
        // on the page, not on the entry the button inherits.
        return new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            [!Button.CommandProperty] = new Binding("DataContext.OpenInBrowserCommand") { Source = this },
            [!Button.CommandParameterProperty] = new Binding(),
            CornerRadius = new CornerRadius(4),
            [ToolTip.TipProperty] = "Open in browser",
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(0, GridUnitType.Auto),
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(0, GridUnitType.Auto),
                },
                Children =
                {
                    new Icon
                    {
                        // This icon sets no Grid.Column, so it lands in column 0, the first Auto
                        // column.
                        FontSize = 12,
                        Value = "fa-solid fa-globe",
                        [Icon.VerticalAlignmentProperty] = VerticalAlignment.Center,
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Margin = new Thickness(10, 0, 10, 0),
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                // The name is bound and shown bold. The file name next to it is
                                // hidden by the IsNotNullOrEmpty converter when FileName is null
                                // or empty, so an entry without a file shows only its name.
                                VerticalAlignment = VerticalAlignment.Center,
                                FontWeight = FontWeight.DemiBold,
                                [!TextBlock.TextProperty] = new Binding("Name"),
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextFillColorTertiaryBrush"),
                                [!TextBlock.IsVisibleProperty] = new Binding("FileName")
                                {
                                    Converter = StringConverters.IsNotNullOrEmpty,
                                },
                                [!TextBlock.TextProperty] = new Binding("FileName"),
                            },
                        },
                    },
                    new Icon
                    {
                        FontSize = 10,
                        [Grid.ColumnProperty] = 2,
                        [Icon.VerticalAlignmentProperty] = VerticalAlignment.Center,
                        Value = "fa-solid fa-up-right-from-square",
                        [!Icon.ForegroundProperty] = new DynamicResourceExtension("TextFillColorTertiaryBrush"),
                    },
                },
            },
        };
    }
}
