/*
 * Builds the whole model details view in code as one vertically scrolling column of bound
 * controls: a header with name, info, status chips and a download split button, then an error
 * line, a loading ring, a version picker, a horizontal image strip and titled lists of
 * descriptions, tags, trigger words and files. Converters and command wrappers are stored in the
 * page's Resources first, and later item templates and the download button look them up there.
 * Item templates get the list item as their DataContext, so anything on the view model is reached
 * through the page, either as a binding anchor or as an explicit Source.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Core.Models.Api.CivArchive;
using Context = CompiledAvaloniaXaml.XamlIlContext.Context<StabilityMatrix.Avalonia.Views.CivArchiveDetailsPage>;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : UserControlBase
{
    public CivArchiveDetailsPage()
    {
        InitializeLayout();
    }

    /// <summary>
    /// Header with the download button, versions, gallery, description, tags, trigger words and
    /// files, in one scrolling column. The item templates reach the view model through the page
    /// (Avalonia 12 binds an ElementName only in XAML's name scope).
    /// </summary>
    private void InitializeLayout()
    {
        // These four entries must exist before any control is built, because the download button
        // reads one directly and the menu items and trigger-word grids find the others with
        // FindResource.
        Resources["KiloFormatterStringConverter"] = CreateKiloFormatterStringConverter();
        Resources["ObjectEqualsConverter"] = CreateObjectEqualsConverter();
        Resources["DownloadModelToDefaultLocationCommand"] = CreateDownloadModelToDefaultLocationCommand();
        Resources["DownloadModelToLocationCommand"] = CreateDownloadModelToLocationCommand();
        var showImageCommand = new StandardUICommand();
        // A command object is not in the visual tree, so the page is passed as the binding anchor;
        // the path then resolves against the page's DataContext.
        showImageCommand.Bind(XamlUICommand.CommandProperty, new Binding("ShowImageDialogCommand"), this);
        Resources["ShowImageDialogCommand"] = showImageCommand;

        // The compiled-XAML gallery tile takes its StaticResource from this page through the context.
        var context = new Context(null, [], "avares://StabilityMatrix.Avalonia/Views/CivArchiveDetailsPage.axaml")
        {
            RootObject = this,
        };
        // Pushing the page as parent puts its Resources in the lookup chain. One context is shared
        // by every gallery tile and description entry built below.
        context.PushParent(this);

        var column = new StackPanel { Margin = new Thickness(12), Spacing = 12 };

        // Header: name, type and creator, installed chip; download to the default or a chosen folder
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var titlePanel = new StackPanel { Spacing = 4 };
        var nameText = new TextBlock { FontSize = 24, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        nameText.Bind(TextBlock.TextProperty, new Binding("Model.Name"));
        titlePanel.Children.Add(nameText);
        var infoPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // One secondary-coloured text block per path. The brush is a dynamic resource, so it
        // follows theme changes.
        foreach (var path in new[] { "Model.Type", "Model.Creator", "Model.Source" })
        {
            var info = new TextBlock();
            info.Bind(TextBlock.TextProperty, new Binding(path));
            info.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
            infoPanel.Children.Add(info);
        }
        var installedChip = new Border { Child = new TextBlock { Text = "Installed" } };
        installedChip.Classes.Add("tag-chip");
        installedChip.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SystemFillColorSuccessBrush"));
        // The chip is shown only while the view model reports the model as installed.
        installedChip.Bind(Visual.IsVisibleProperty, new Binding("IsInstalled"));
        infoPanel.Children.Add(installedChip);
        var deletedChip = new Border { Child = new TextBlock { Text = "Deleted from its site" } };
        deletedChip.Classes.Add("tag-chip");
        // The fallback keeps the chip hidden while Model is null or the path cannot resolve.
        deletedChip.Bind(Visual.IsVisibleProperty, new Binding("Model.IsDeleted") { FallbackValue = false });
        infoPanel.Children.Add(deletedChip);
        titlePanel.Children.Add(infoPanel);
        headerGrid.Children.Add(titlePanel);

        var locationsFlyout = new FAMenuFlyout
        {
            ItemTemplate = new FuncDataTemplate<string>((_, _) => CreateDownloadLocationMenuItem()),
        };
        // The page is the anchor because the flyout's items binding has to find the view model
        // from outside the visual tree.
        locationsFlyout.Bind(FAMenuFlyout.ItemsSourceProperty, new Binding("DownloadLocations"), this);
        var downloadButton = new SplitButton
        {
            VerticalAlignment = VerticalAlignment.Top,
            Content = "Download",
            Command = (ICommand)Resources["DownloadModelToDefaultLocationCommand"]!,
            Flyout = locationsFlyout,
        };
        // The negated binding turns the button off for as long as a download is running.
        downloadButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsDownloading"));
        ToolTip.SetTip(downloadButton, "Download the primary file into the models folder of its type, or a folder from the menu");
        Grid.SetColumn(downloadButton, 1);
        headerGrid.Children.Add(downloadButton);
        column.Children.Add(headerGrid);

        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        errorText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("SystemFillColorCriticalBrush"));
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        errorText.Bind(Visual.IsVisibleProperty, new Binding("!!ErrorMessage"));
        column.Children.Add(errorText);
        var loadingRing = new Controls.ProgressRing { Width = 48, Height = 48, IsIndeterminate = true };
        loadingRing.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        column.Children.Add(loadingRing);

        var versionBox = new ComboBox { MinWidth = 200 };
        versionBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("Model.Versions"));
        versionBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedVersion"));
        ToolTip.SetTip(versionBox, "Version");
        column.Children.Add(versionBox);

        var gallery = new ItemsRepeater
        {
            Layout = new StackLayout { Orientation = Orientation.Horizontal, Spacing = 8 },
            ItemTemplate = new FuncDataTemplate<CivArchiveDetailsPageViewModel.GalleryImage>(
                (_, _) => new Border { Width = 200, Height = 260, Child = (Control)ItemTemplateBuilder.BuildGalleryImage(context) }
            ),
        };
        gallery.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("Images"));
        // The horizontal scroll viewer lets a long image strip scroll sideways without widening
        // the column.
        column.Children.Add(new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, Content = gallery });

        column.Children.Add(
            CreateSection("Descriptions", "Description", new StackLayout { Spacing = 4 }, (_, _) => (Control)ItemTemplateBuilder.BuildDescriptionEntry(context))
        );
        column.Children.Add(CreateSection("Model.Tags", "Tags", NewWrapLayout(), (_, _) => CreateTagCard()));
        column.Children.Add(
            CreateSection("SelectedVersion.TrainedWords", "Trigger words (click to copy)", NewWrapLayout(), (_, _) => CreateTriggerWordGrid())
        );
        column.Children.Add(CreateSection("SelectedVersion.Files", "Files", new StackLayout { Spacing = 6 }, (_, _) => BuildFileRow()));

        // The whole column scrolls as one unit inside a single outer scroll viewer.
        Content = new ScrollViewer { Content = column };
    }

    private static WrapLayout NewWrapLayout() => new() { HorizontalSpacing = 6, VerticalSpacing = 6 };

    /// <summary>
    /// A titled list of the items at the path, hidden while there are none.
    /// </summary>
    private static StackPanel CreateSection(string itemsPath, string title, FALayout layout, Func<object?, INameScope, Control> build)
    {
        var section = new StackPanel { Spacing = 6 };
        // The double negation turns the item count into a boolean, so a count of 0 hides the
        // section. The fallback also hides it when the path cannot resolve, for example while
        // SelectedVersion is null.
        section.Bind(Visual.IsVisibleProperty, new Binding($"!!{itemsPath}.Count") { FallbackValue = false });
        section.Children.Add(new TextBlock { Text = title, FontWeight = FontWeight.SemiBold });
        // The object-typed template accepts any item. None of the callers use the build arguments;
        // their controls bind to the item through an empty binding or a context path.
        var repeater = new ItemsRepeater { Layout = layout, ItemTemplate = new FuncDataTemplate<object>(build) };
        repeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding(itemsPath));
        section.Children.Add(repeater);
        return section;
    }

    private static KiloFormatterStringConverter CreateKiloFormatterStringConverter()
    {
        return new KiloFormatterStringConverter();
    }

    private static ObjectEqualsConverter CreateObjectEqualsConverter()
    {
        return new ObjectEqualsConverter();
    }

    /// <summary>
    /// Wraps the view model command so it can live in Resources and be handed out before the
    /// DataContext is set; the binding fills in the real command later.
    /// </summary>
    private StandardUICommand CreateDownloadModelToDefaultLocationCommand()
    {
        var command = new StandardUICommand();
        command.Bind(XamlUICommand.CommandProperty, new Binding("DownloadModelToDefaultLocationCommand"), this);
        return command;
    }

    private StandardUICommand CreateDownloadModelToLocationCommand()
    {
        var command = new StandardUICommand();
        command.Bind(XamlUICommand.CommandProperty, new Binding("DownloadModelToLocationCommand"), this);
        return command;
    }

    private MenuFlyoutItem CreateDownloadLocationMenuItem()
    {
        // The lookup walks up from the page to its own Resources, where the entry was stored at
        // start-up. The result is null if the key is missing.
        var item = new MenuFlyoutItem
        {
            Command = this.FindResource("DownloadModelToLocationCommand") as ICommand
        };
        // The empty binding makes the location string both the parameter passed to the command and
        // the text shown in the menu.
        item.Bind(MenuFlyoutItem.CommandParameterProperty, new Binding());
        item.Bind(MenuFlyoutItem.TextProperty, new Binding());
        return item;
    }

    private static Card CreateTagCard()
    {
        var card = new Card { Padding = new Thickness(8, 2, 8, 2) };

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        card.Content = panel;

        var icon = new Icon { VerticalAlignment = VerticalAlignment.Center, FontSize = 10 };
        icon.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        // The icon uses the tertiary text brush and a smaller font so the tag text stays the main
        // element of the card.
        icon.Value = "fa-solid fa-tag";
        panel.Children.Add(icon);

        var textBlock = new TextBlock { FontSize = 12, FontWeight = FontWeight.Light };
        // The empty binding shows the tag item itself as the card's text.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        textBlock.TextAlignment = TextAlignment.Center;
        panel.Children.Add(textBlock);

        return card;
    }

    private Grid CreateTriggerWordGrid()
    {
        // The button and the border share one grid cell, so the border draws on top of the button
        // as an outline.
        var grid = new Grid();

        var button = new Button { Padding = new Thickness(12, 6, 12, 6) };
        grid.Children.Add(button);
        // The button's own DataContext is the trigger word, so the command is reached through the
        // page; the empty CommandParameter binding passes the word itself.
        button.Bind(Button.CommandProperty, new Binding("DataContext.CopyTriggerWordCommand") { Source = this });
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ContentControl.ContentProperty, new Binding());
        button.CornerRadius = new CornerRadius(14);

        var border = new Border();
        grid.Children.Add(border);
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SystemAccentColor"));
        border.BorderThickness = new Thickness(2);
        border.CornerRadius = new CornerRadius(14);
        // Hit testing is turned off so pointer input passes through the outline to the button
        // underneath.
        border.IsHitTestVisible = false;

        // The outline's visibility comes from the ObjectEqualsConverter resource, applied to the
        // two values bound below.
        var visibility = new MultiBinding
        {
            Converter = this.FindResource("ObjectEqualsConverter") as IMultiValueConverter
        };
        // This path has no Source, so it resolves against the item's DataContext, which is the
        // trigger word.
        visibility.Bindings.Add(new Binding("IsModelInstalled"));
        visibility.Bindings.Add(
            new Binding("DataContext.SelectedImage.LocalImagePath.ModelFile") { Source = this }
        );
        border.Bind(Visual.IsVisibleProperty, visibility);

        return grid;
    }
}
