/*
 * Builds one browser model card entirely in code rather than markup, and returns its outer border.
 * The card has an image area, overlaid chips and a stats footer. Bindings without a source resolve
 * against the card's own DataContext. Commands are bound through the page's DataContext, so every
 * action receives the card's data object as its parameter. The card scale and the image display
 * mode come from the DataContext of the nearest BetterScrollViewer ancestor. Small static helpers
 * build repeated pieces such as chips, stat icons and stat text.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.Scroll;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using Icon = Projektanker.Icons.Avalonia.Icon;
using Symbol = FluentAvalonia.UI.Controls.Symbol;
using SymbolIcon = FluentAvalonia.UI.Controls.SymbolIcon;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveBrowserPage : UserControlBase
{
    /// <summary>
    /// Returns a Border named HoverBorder wrapping a borderless button, whose content is a scale
    /// transform around a two-row grid. HoverBorder and CardBottom are registered in the supplied
    /// name scope so they can be found by name within the template.
    /// </summary>
    private Control CreateModelCard(object? item, INameScope nameScope)
    {
        var hoverBorder = new Border
        {
            Name = "HoverBorder",
            Margin = new Thickness(8),
            ClipToBounds = true,
            CornerRadius = new CornerRadius(8),
        };
        // Setting Name alone does not make the element findable through the template's scope; the
        // explicit Register call does.
        nameScope.Register("HoverBorder", hoverBorder);

        var contextFlyout = new MenuFlyout();

        // The command resolves on the page's view model, and the parameter is the card's
        // DataContext, via the path-less Binding in CreateCommandMenuItem.
        var openItem = CreateCommandMenuItem("Open on CivArchive", "OpenOnCivArchiveCommand", Symbol.Open);
        contextFlyout.Items.Add(openItem);

        var browseCreatorItem = CreateCommandMenuItem("Browse creator", "BrowseCreatorCommand", Symbol.Find);
        // Hidden when Creator is null or empty, so this command is only offered for cards that
        // name a creator.
        browseCreatorItem.Bind(
            Visual.IsVisibleProperty,
            new Binding("Creator") { Converter = StringConverters.IsNotNullOrEmpty }
        );
        contextFlyout.Items.Add(browseCreatorItem);

        var copyHashItem = CreateCommandMenuItem("Copy SHA256", "CopySha256Command", Symbol.Copy);
        copyHashItem.Bind(
            Visual.IsVisibleProperty,
            new Binding("Sha256") { Converter = StringConverters.IsNotNullOrEmpty }
        );
        contextFlyout.Items.Add(copyHashItem);

        // The flyout is attached to the outermost element, so right-clicking anywhere on the card
        // opens it.
        hoverBorder.ContextFlyout = contextFlyout;

        var cardButton = new Button
        {
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(8),
        };
        cardButton.Classes.Add("transparent-full");
        // A path-less Binding yields the DataContext itself, so the details command receives the
        // card's data object.
        cardButton.Bind(Button.CommandProperty, ViewModelBinding("OpenModelDetailsCommand"));
        cardButton.Bind(Button.CommandParameterProperty, new Binding());
        hoverBorder.Child = cardButton;

        var scaleTransform = new ScaleTransform();
        var layoutTransform = new LayoutTransformControl();
        // ScaleTransform is not a visual, so a RelativeSource lookup has no tree position of its
        // own. The layoutTransform control is passed as the anchor to start the ancestor search. A
        // fallback of 1 leaves the card unscaled when no ancestor or value is found.
        BindWithAnchor(
            scaleTransform,
            ScaleTransform.ScaleXProperty,
            AncestorViewModelBinding("DataContext.ResizeFactor", 1d),
            layoutTransform
        );
        BindWithAnchor(
            scaleTransform,
            ScaleTransform.ScaleYProperty,
            AncestorViewModelBinding("DataContext.ResizeFactor", 1d),
            layoutTransform
        );
        // Because this is a layout transform, the scaled size also drives layout. With
        // ResizeFactor 0.8, the 330-wide card occupies a 264-wide slot.
        layoutTransform.LayoutTransform = scaleTransform;
        cardButton.Content = layoutTransform;

        // The image row is fixed at 300; the footer row sizes to its content.
        var cardGrid = new Grid { Width = 330, RowDefinitions = new RowDefinitions("300,Auto") };
        layoutTransform.Child = cardGrid;

        var imageGrid = new Grid { ClipToBounds = true };
        cardGrid.Children.Add(imageGrid);

        // Shown with the centered image as a pair: this blurred fill copy sits behind the Uniform
        // image and fills its letterbox bars. Children in the same grid cell draw in insertion
        // order.
        var blurredImage = new BetterAdvancedImage((Uri?)null)
        {
            CornerRadius = new CornerRadius(8),
            Stretch = Stretch.UniformToFill,
            Effect = new BlurEffect { Radius = 24 },
        };
        // The fallback of true means that, without an ancestor, the centered pair is shown.
        blurredImage.Bind(
            Visual.IsVisibleProperty,
            AncestorViewModelBinding("DataContext.ShowCenteredImages", true)
        );
        blurredImage.Bind(BetterAdvancedImage.SourceProperty, new Binding("ImageUrl"));
        imageGrid.Children.Add(blurredImage);

        var centeredImage = new BetterAdvancedImage((Uri?)null)
        {
            CornerRadius = new CornerRadius(8),
            Stretch = Stretch.Uniform,
        };
        centeredImage.Bind(
            Visual.IsVisibleProperty,
            AncestorViewModelBinding("DataContext.ShowCenteredImages", true)
        );
        centeredImage.Bind(BetterAdvancedImage.SourceProperty, new Binding("ImageUrl"));
        imageGrid.Children.Add(centeredImage);

        var filledImage = new BetterAdvancedImage((Uri?)null)
        {
            CornerRadius = new CornerRadius(8),
            Stretch = Stretch.UniformToFill,
        };
        // The '!' prefix negates the path, so this image is shown exactly when the centered pair
        // is hidden. Its fallback of false keeps the no-ancestor case consistent with the pair's
        // fallback of true.
        filledImage.Bind(
            Visual.IsVisibleProperty,
            AncestorViewModelBinding("!DataContext.ShowCenteredImages", false)
        );
        filledImage.Bind(BetterAdvancedImage.SourceProperty, new Binding("ImageUrl"));
        imageGrid.Children.Add(filledImage);

        var noImageBorder = new Border();
        // The placeholder is added after the images, so when ImageUrl is null or empty it draws
        // over the image cell.
        noImageBorder.Bind(
            Border.BackgroundProperty,
            new DynamicResourceExtension("ControlAltFillColorSecondaryBrush")
        );
        noImageBorder.Bind(
            Visual.IsVisibleProperty,
            new Binding("ImageUrl") { Converter = StringConverters.IsNullOrEmpty }
        );
        var noImagePanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.5,
            Spacing = 6,
        };
        noImagePanel.Children.Add(
            new Icon
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 36,
                Value = "fa-regular fa-image",
            }
        );
        noImagePanel.Children.Add(
            new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, Text = "No image" }
        );
        noImageBorder.Child = noImagePanel;
        imageGrid.Children.Add(noImageBorder);

        var tagPanel = new WrapPanel
        {
            Margin = new Thickness(8, 8, 8, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Horizontal,
        };
        // HasModelType is bound directly as a boolean. The other two chips appear only for
        // non-empty strings.
        tagPanel.Children.Add(CreateTextChip(new Binding("HasModelType"), "ModelType"));
        tagPanel.Children.Add(
            CreateTextChip(
                new Binding("BaseModel") { Converter = StringConverters.IsNotNullOrEmpty },
                "BaseModel"
            )
        );
        tagPanel.Children.Add(
            CreateTextChip(
                new Binding("VersionName") { Converter = StringConverters.IsNotNullOrEmpty },
                "VersionName"
            )
        );
        // The tag panel sits top-left and the status panel top-right in the image cell. Both are
        // added last so they draw above the images and the placeholder.
        imageGrid.Children.Add(tagPanel);

        var statusPanel = new StackPanel
        {
            Margin = new Thickness(8, 8, 4, 8),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Horizontal,
        };

        // Each status chip is independent, so any combination of Installed, NSFW and Deleted can
        // show at once, laid out left to right.
        var installedChip = new Border();
        installedChip.Classes.Add("tag-chip");
        installedChip.Classes.Add("success");
        installedChip.Bind(Visual.IsVisibleProperty, new Binding("IsInstalled"));
        ToolTip.SetTip(installedChip, "Already in your library");
        var installedContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        installedContent.Children.Add(new SymbolIcon { Symbol = Symbol.Checkmark });
        installedContent.Children.Add(new TextBlock { Text = "Installed" });
        installedChip.Child = installedContent;
        statusPanel.Children.Add(installedChip);

        var nsfwChip = new Border();
        nsfwChip.Classes.Add("tag-chip");
        nsfwChip.Classes.Add("caution");
        nsfwChip.Bind(Visual.IsVisibleProperty, new Binding("IsNsfw"));
        ToolTip.SetTip(nsfwChip, "Not safe for work");
        nsfwChip.Child = new TextBlock { Text = "NSFW" };
        statusPanel.Children.Add(nsfwChip);

        var deletedChip = new Border();
        deletedChip.Classes.Add("tag-chip");
        deletedChip.Classes.Add("critical");
        deletedChip.Bind(Visual.IsVisibleProperty, new Binding("IsDeleted"));
        var deletedContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        deletedContent.Children.Add(new SymbolIcon { Symbol = Symbol.Delete });
        deletedContent.Children.Add(new TextBlock { Text = "Deleted" });
        deletedChip.Child = deletedContent;
        statusPanel.Children.Add(deletedChip);

        imageGrid.Children.Add(statusPanel);

        // CardBottom occupies grid row 1, the Auto row below the 300-high image.
        var cardBottom = new Border { Name = "CardBottom" };
        nameScope.Register("CardBottom", cardBottom);
        Grid.SetRow(cardBottom, 1);
        cardGrid.Children.Add(cardBottom);

        var bottomGrid = new Grid
        {
            Margin = new Thickness(10),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
        };
        cardBottom.Child = bottomGrid;

        // Long names are cut to one line with an ellipsis. The tooltip carries the full Name.
        var titleText = new TextBlock
        {
            MaxWidth = 300,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
        };
        titleText.Bind(TextBlock.TextProperty, new Binding("Name"));
        titleText.Bind(ToolTip.TipProperty, new Binding("Name"));
        bottomGrid.Children.Add(titleText);

        // The negative left margin shifts the button 6 units left of the title's edge.
        var creatorButton = new Button
        {
            Margin = new Thickness(-6, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(12),
        };
        Grid.SetRow(creatorButton, 1);
        creatorButton.Classes.Add("transparent");
        creatorButton.Bind(Button.CommandProperty, ViewModelBinding("BrowseCreatorCommand"));
        creatorButton.Bind(Button.CommandParameterProperty, new Binding());
        // This button uses the same Creator visibility rule as the Browse creator menu item, so
        // the two entry points appear together.
        creatorButton.Bind(
            Visual.IsVisibleProperty,
            new Binding("Creator") { Converter = StringConverters.IsNotNullOrEmpty }
        );
        ToolTip.SetTip(creatorButton, "Browse creator");
        var creatorPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        creatorPanel.Children.Add(
            new Icon
            {
                FontSize = 11,
                Foreground = new ImmutableSolidColorBrush(0xCCFFFFFF),
                Value = "fa-solid fa-user",
            }
        );
        creatorPanel.Children.Add(CreateStatText(new Binding("Creator")));
        creatorButton.Content = creatorPanel;
        bottomGrid.Children.Add(creatorButton);

        // The star column lets Source take the remaining width, while downloads and date keep
        // their natural size at the right.
        var statsGrid = new Grid
        {
            Margin = new Thickness(0, 6, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
        };
        Grid.SetRow(statsGrid, 2);

        var sourcePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        sourcePanel.Children.Add(CreateStatIcon("fa-solid fa-server"));
        sourcePanel.Children.Add(CreateStatText(new Binding("Source")));
        statsGrid.Children.Add(sourcePanel);

        var downloadsPanel = new StackPanel
        {
            Margin = new Thickness(8, 0, 0, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        };
        Grid.SetColumn(downloadsPanel, 1);
        ToolTip.SetTip(downloadsPanel, "Downloads");
        downloadsPanel.Children.Add(CreateStatIcon("fa-solid fa-download"));
        // The converter is looked up once, when the card is built. If the resource is not an
        // IValueConverter, 'as' gives null and the count is shown unconverted.
        downloadsPanel.Children.Add(
            CreateStatText(
                new Binding("DownloadCount")
                {
                    Converter = this.FindResource("KiloFormatterConverter") as IValueConverter,
                }
            )
        );
        statsGrid.Children.Add(downloadsPanel);

        var datePanel = new StackPanel
        {
            Margin = new Thickness(8, 0, 0, 0),
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        };
        Grid.SetColumn(datePanel, 2);
        // The tooltip uses the culture's full date/time pattern, and the visible text uses its
        // short date pattern.
        datePanel.Bind(ToolTip.TipProperty, new Binding("CreatedAt") { StringFormat = "{0:F}" });
        datePanel.Children.Add(CreateStatIcon("fa-regular fa-calendar"));
        datePanel.Children.Add(CreateStatText(new Binding("CreatedAt") { StringFormat = "{0:d}" }));
        statsGrid.Children.Add(datePanel);

        bottomGrid.Children.Add(statsGrid);

        return hoverBorder;
    }

    /// <summary>
    /// Creates a menu item with a command looked up by name on the page's view model, and passes
    /// the card's DataContext as the parameter.
    /// </summary>
    private MenuItem CreateCommandMenuItem(string header, string commandName, Symbol symbol)
    {
        var menuItem = new MenuItem { Header = header, Icon = new SymbolIcon { Symbol = symbol } };
        menuItem.Bind(MenuItem.CommandProperty, ViewModelBinding(commandName));
        menuItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        return menuItem;
    }

    /// <summary>
    /// Source is the page itself, so the path always reaches the page's DataContext, whatever
    /// DataContext the bound element has.
    /// </summary>
    private Binding ViewModelBinding(string path) => new($"DataContext.{path}") { Source = this };

    /// <summary>
    /// Finds the nearest BetterScrollViewer ancestor and reads the given path from it.
    /// FallbackValue covers a missing ancestor or unresolvable path, and TargetNullValue covers a
    /// resolved null, so both yield the same default.
    /// </summary>
    private static Binding AncestorViewModelBinding(string path, object fallbackValue) =>
        new(path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(BetterScrollViewer),
            },
            FallbackValue = fallbackValue,
            TargetNullValue = fallbackValue,
        };

    /// <summary>
    /// The anchor gives the binding a place in the tree, so relative-source lookups work on targets
    /// that are not visuals themselves.
    /// </summary>
    private static void BindWithAnchor(
        AvaloniaObject target,
        AvaloniaProperty property,
        BindingBase binding,
        object anchor
    )
    {
        target.Bind(property, binding, anchor);
    }

    /// <summary>
    /// Creates a tag-chip border whose visibility comes from the given binding and whose text is
    /// bound to textPath on the DataContext.
    /// </summary>
    private static Border CreateTextChip(BindingBase isVisibleBinding, string textPath)
    {
        var chip = new Border();
        chip.Classes.Add("tag-chip");
        chip.Bind(Visual.IsVisibleProperty, isVisibleBinding);
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(textPath));
        chip.Child = text;
        return chip;
    }

    /// <summary>
    /// Creates an 11-point icon in semi-transparent white.
    /// </summary>
    private static Icon CreateStatIcon(string value) =>
        new()
        {
            FontSize = 11,
            Foreground = new ImmutableSolidColorBrush(0xAAFFFFFF),
            Value = value,
        };

    /// <summary>
    /// Creates 12-point text in semi-transparent white that is more opaque than the stat icons,
    /// bound to whatever binding is passed, including formatted or converted ones.
    /// </summary>
    private static TextBlock CreateStatText(BindingBase textBinding)
    {
        var text = new TextBlock { FontSize = 12, Foreground = new ImmutableSolidColorBrush(0xDDFFFFFF) };
        text.Bind(TextBlock.TextProperty, textBinding);
        return text;
    }
}
