/*
 * Builds the CivArchive browser page entirely in code when it is constructed. A browse grid holds
 * the search row, two filter rows, an error line and a scrolling wrap of result cards. A details
 * grid occupies the same space and is shown instead while IsDetailsOpen is true. Each result item
 * is passed through CreateSearchResultTemplate to CreateModelCard, and plain bindings resolve
 * against the page's DataContext. GoBack hands navigation to that DataContext when it implements
 * IHandleNavigation.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.Scroll;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.CivArchive;

namespace StabilityMatrix.Avalonia.Views;

[SuppressMessage("ReSharper", "UnusedMember.Global")]
public partial class CivArchiveBrowserPage : UserControlBase, IHandleNavigation
{
    public CivArchiveBrowserPage()
    {
        InitializeLayout();
    }

    /// <summary>
    /// Back from the opened model's details to the results.
    /// </summary>
    public bool GoBack() => DataContext is IHandleNavigation navigation && navigation.GoBack();

    /// <summary>
    /// Search row, the two filter rows and the result cards; over them, when a model is opened,
    /// its details with a back button.
    /// </summary>
    private void InitializeLayout()
    {
        // This converter is registered in the page resources before any card exists, so the
        // FindResource lookup in the card builder can find it for the download counts.
        Resources["KiloFormatterConverter"] = CreateKiloFormatterConverter();

        var browseGrid = new Grid { Margin = new Thickness(8), RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*") };
        // The leading "!" negates IsDetailsOpen, so the browse grid and the details grid are never
        // visible at the same time.
        browseGrid.Bind(Visual.IsVisibleProperty, new Binding("!IsDetailsOpen"));

        var searchGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        var searchBox = new TextBox
        {
            Watermark = "Search CivArchive",
            InnerLeftContent = new Icon { Margin = new Thickness(8, 0, 0, 0), Value = "fa-solid fa-magnifying-glass" },
        };
        searchBox.Bind(TextBox.TextProperty, new Binding("SearchQuery"));
        // Pressing Enter runs the same SearchCommand as the button, but only when the DataContext
        // is a CivArchiveBrowserViewModel. With any other DataContext the key press does nothing
        // here.
        searchBox.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter && DataContext is CivArchiveBrowserViewModel viewModel)
                viewModel.SearchCommand.Execute(null);
        };
        searchGrid.Children.Add(searchBox);

        var searchButton = new Button { Margin = new Thickness(8, 0, 0, 0), Content = "Search" };
        searchButton.Classes.Add("accent");
        searchButton.Bind(Button.CommandProperty, new Binding("SearchCommand"));
        Grid.SetColumn(searchButton, 1);
        searchGrid.Children.Add(searchButton);

        // The slider writes ResizeFactor, which every card reads as its scale. For example, a
        // value of 0.5 renders a 330-pixel card at 165 pixels, and a value of 1.5 renders it at
        // 495 pixels.
        var sizeSlider = new Slider { Width = 120, Margin = new Thickness(12, 0, 0, 0), Minimum = 0.5, Maximum = 1.5 };
        sizeSlider.Bind(RangeBase.ValueProperty, new Binding("ResizeFactor"));
        ToolTip.SetTip(sizeSlider, "Card size");
        Grid.SetColumn(sizeSlider, 2);
        searchGrid.Children.Add(sizeSlider);
        browseGrid.Children.Add(searchGrid);

        browseGrid.Children.Add(CreateFilterRow(1, "TypeFilters", TypeFilterToggleTemplate));
        browseGrid.Children.Add(CreateFilterRow(2, "BaseModelFilters", BaseModelFilterToggleTemplate));

        var errorText = new TextBlock { Margin = new Thickness(4, 8), TextWrapping = TextWrapping.Wrap };
        errorText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SystemFillColorCriticalBrush"));
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        // The double negation turns ErrorMessage into a boolean, so the error line's visibility
        // follows whether a message is present.
        errorText.Bind(Visual.IsVisibleProperty, new Binding("!!ErrorMessage"));
        Grid.SetRow(errorText, 3);
        browseGrid.Children.Add(errorText);

        var resultsControl = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = CreateSearchResultTemplate(),
        };
        resultsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Results"));
        // Cards find this BetterScrollViewer as their ancestor to read ResizeFactor and
        // ShowCenteredImages from its inherited DataContext. With another scroll viewer type,
        // those bindings would find nothing and the cards would keep their fallback values.
        var resultsScrollViewer = new BetterScrollViewer { Margin = new Thickness(0, 8, 0, 0), Content = resultsControl };
        Grid.SetRow(resultsScrollViewer, 4);
        browseGrid.Children.Add(resultsScrollViewer);

        var loadingRing = new Controls.ProgressRing
        {
            Width = 48,
            Height = 48,
            IsIndeterminate = true,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        loadingRing.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        // The ring shares row 4 with the results and is added after them, so it is drawn on top of
        // the cards while IsLoading is true.
        Grid.SetRow(loadingRing, 4);
        browseGrid.Children.Add(loadingRing);

        var detailsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        detailsGrid.Bind(Visual.IsVisibleProperty, new Binding("IsDetailsOpen"));
        var backButton = new Button
        {
            Margin = new Thickness(8, 8, 0, 0),
            Content = new FluentAvalonia.UI.Controls.FASymbolIcon { Symbol = FluentAvalonia.UI.Controls.FASymbol.Back },
        };
        backButton.Classes.Add("transparent");
        backButton.Bind(Button.CommandProperty, new Binding("CloseDetailsCommand"));
        ToolTip.SetTip(backButton, "Back to the results");
        detailsGrid.Children.Add(backButton);
        var detailsContent = new ContentControl();
        detailsContent.Bind(ContentControl.ContentProperty, new Binding("Details"));
        Grid.SetRow(detailsContent, 1);
        detailsGrid.Children.Add(detailsContent);

        // A plain Panel stacks both grids in the same area. The two opposite visibility bindings
        // decide which grid shows.
        Content = new Panel { Children = { browseGrid, detailsGrid } };
    }

    /// <summary>
    /// The row argument places the filter list in its grid row: 1 for type filters and 2 for base
    /// model filters. The template builds one toggle per filter option.
    /// </summary>
    private static ItemsControl CreateFilterRow(int row, string itemsPath, IDataTemplate template)
    {
        var filters = new ItemsControl
        {
            Margin = new Thickness(0, 6, 0, 0),
            ItemsPanel = CreateHorizontalItemsPanel(),
            ItemTemplate = template,
        };
        filters.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        // The style gives every toggle button in this row a 6-pixel right margin, which spaces the
        // buttons evenly along the horizontal panel.
        filters.Styles.Add(
            new Style(x => x.OfType<ToggleButton>()) { Setters = { new Setter(MarginProperty, new Thickness(0, 0, 6, 0)) } }
        );
        Grid.SetRow(filters, row);
        return filters;
    }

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
    /// Each result's card binds to its item; its named parts are registered in the template's name scope.
    /// </summary>
    private IDataTemplate CreateSearchResultTemplate() =>
        new FuncDataTemplate<CivArchiveSearchResult>((item, scope) => CreateModelCard(item, scope));
}
