/*
 * Builds, in code, the card shown for one search result: a fixed-size button whose text and
 * visibility all come from bindings to property names on its data context. Clicking the card runs
 * the bound SelectCommand, and its right-click flyout opens the item's Url through the shared
 * open-URL command. Inside, a four-row grid stacks an optional tag badge, the author and name, a
 * detail line and a stats row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Languages;
using Icon = Projektanker.Icons.Avalonia.Icon;
using Symbol = FluentAvalonia.UI.Controls.Symbol;
using SymbolIcon = FluentAvalonia.UI.Controls.SymbolIcon;

namespace StabilityMatrix.Avalonia.Views;

public partial class HuggingFacePage : UserControlBase
{
    /// <summary>
    /// Every call returns a fresh control tree with no data context of its own, so each result
    /// needs its own card, because an Avalonia control can only have one parent.
    /// </summary>
    private static Button BuildSearchResultTemplate()
    {
        var card = new Button
        {
            Width = 248,
            Height = 158,
            Padding = new Thickness(12),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            CornerRadius = new CornerRadius(10)
        };
        // The ! indexer binds the property instead of setting it once, so the command is looked up
        // on whatever item the card is showing.
        card[!Button.CommandProperty] = new Binding("SelectCommand");

        var openMenuItem = new MenuItem
        {
            Command = IOCommands.OpenUrlCommand,
            Header = Languages.Resources.Action_OpenOnHuggingFace,
            Icon = new SymbolIcon { Symbol = Symbol.Open }
        };
        // The parameter is bound rather than fixed, so the shared command receives the URL of this
        // card's item.
        openMenuItem[!MenuItem.CommandParameterProperty] = new Binding("Url");

        var flyout = new MenuFlyout();
        flyout.Items.Add(openMenuItem);
        card.ContextFlyout = flyout;

        // Rows are badge, header, detail and stats. The star row takes whatever height the three
        // Auto rows leave, which keeps the detail and stats lines at the bottom of the card even
        // when the name is short.
        var content = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto") };
        card.Content = content;

        // Tag badge
        var badgeText = new TextBlock { FontSize = 11, Opacity = 0.85 };
        badgeText[!TextBlock.TextProperty] = new Binding("PipelineTag");

        var badge = new Border
        {
            Padding = new Thickness(6, 1, 6, 1),
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(4),
            Child = badgeText
        };
        Grid.SetRow(badge, 0);
        // A dynamic resource is used so the badge fill follows theme changes while the card is
        // shown.
        badge[!Border.BackgroundProperty] = new DynamicResourceExtension("SubtleFillColorSecondaryBrush");
        // When the badge is hidden, its Auto row shrinks to zero height and the header moves to
        // the top, keeping only its own 8-pixel margin.
        badge[!Visual.IsVisibleProperty] = new Binding("HasPipelineTag");
        content.Children.Add(badge);

        // Author and name
        var header = new StackPanel
        {
            Margin = new Thickness(0, 8, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Vertical
        };
        Grid.SetRow(header, 1);
        content.Children.Add(header);

        var authorText = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.6,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The author line is hidden when HasAuthor is false, so the name moves up within the
        // header.
        authorText[!Visual.IsVisibleProperty] = new Binding("HasAuthor");
        authorText[!TextBlock.TextProperty] = new Binding("Author");
        header.Children.Add(authorText);

        var nameText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.Wrap
        };
        nameText[!TextBlock.TextProperty] = new Binding("Name");
        // The tooltip shows the bound Id, which can still be read in full when the name is cut off
        // after two lines.
        nameText[!ToolTip.TipProperty] = new Binding("Id");
        header.Children.Add(nameText);

        // Detail line
        var detailText = new TextBlock
        {
            Margin = new Thickness(0, 6, 0, 0),
            FontSize = 11,
            Opacity = 0.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetRow(detailText, 2);
        detailText[!TextBlock.TextProperty] = new Binding("LastModifiedText");
        content.Children.Add(detailText);

        // Stats row
        var stats = new Grid
        {
            Margin = new Thickness(0, 8, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*")
        };
        Grid.SetRow(stats, 3);
        content.Children.Add(stats);

        var downloads = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(downloads, 0);
        // The tooltip is set on the whole group, so hovering over either the icon or the number
        // shows the label.
        ToolTip.SetTip(downloads, Languages.Resources.Label_Downloads);
        downloads.Children.Add(new Icon { FontSize = 11, Opacity = 0.7, Value = "fa-solid fa-download" });

        var downloadsText = new TextBlock { FontSize = 12, Opacity = 0.85 };
        downloadsText[!TextBlock.TextProperty] = new Binding("DownloadsText");
        downloads.Children.Add(downloadsText);
        stats.Children.Add(downloads);

        var likes = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Spacing = 4
        };
        Grid.SetColumn(likes, 1);
        ToolTip.SetTip(likes, Languages.Resources.Label_Likes);
        likes.Children.Add(new Icon { FontSize = 11, Opacity = 0.7, Value = "fa-solid fa-heart" });

        var likesText = new TextBlock { FontSize = 12, Opacity = 0.85 };
        likesText[!TextBlock.TextProperty] = new Binding("LikesText");
        likes.Children.Add(likesText);
        stats.Children.Add(likes);

        var sideText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            Opacity = 0.45,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The library name is right-aligned inside the remaining column, so it sits against the
        // card's right edge.
        Grid.SetColumn(sideText, 2);
        sideText[!TextBlock.TextProperty] = new Binding("LibraryName");
        stats.Children.Add(sideText);

        return card;
    }
}
