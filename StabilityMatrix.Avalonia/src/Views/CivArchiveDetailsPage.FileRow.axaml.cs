/*
 * Builds in code the visual tree for one downloadable file row: a rounded border holding a
 * vertical stack of a header (icon, wrapped name, "Primary" badge), a details line (size and
 * format tags plus a Download button), a click-to-copy SHA256 line, and a wrapped list of mirror
 * buttons. Every data binding without an explicit Source resolves against the row's inherited
 * DataContext, which must be the file item. The two commands are the exception and are routed
 * through the page's own DataContext. Mirror buttons come from BuildOpenInBrowserButton, which the
 * repeater calls once per mirror.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Core.Models.Api.CivArchive;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : UserControlBase
{
    /// <summary>
    /// Starts at -1, a value a selected tab index does not take when a tab is selected, so no index
    /// counts as handled at first.
    /// </summary>
    private int lastHandledSelectedTabIndex = -1;

    /// <summary>
    /// Each call returns a fresh, unattached tree. The caller must place it where the DataContext
    /// exposes Name, IsPrimary, HasSize, FormattedSize, Format, Sha256 and Mirrors, or those
    /// bindings stay empty.
    /// </summary>
    private Control BuildFileRow()
    {
        var border = new Border { Padding = new Thickness(8, 8, 8, 8) };
        border.Classes.Add("FileRow");
        border.CornerRadius = new CornerRadius(6, 6, 6, 6);

        var rowPanel = new StackPanel { Spacing = 6 };
        border.Child = rowPanel;

        // Header: icon, file name and primary badge
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        rowPanel.Children.Add(headerGrid);

        var fileIcon = new Icon
        {
            Margin = new Thickness(0, 2, 8, 0),
            VerticalAlignment = VerticalAlignment.Top,
            FontSize = 16,
        };
        // A dynamic resource binding keeps the icon colour in step with theme changes instead of
        // fixing it at build time.
        fileIcon.Bind(Icon.ForegroundProperty, new DynamicResourceExtension("AccentButtonBackground"));
        fileIcon.Value = "fa-solid fa-file-lines";
        headerGrid.Children.Add(fileIcon);

        var nameText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.SemiBold };
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.TextWrapping = TextWrapping.Wrap;
        nameText.Bind(ToolTip.TipProperty, new Binding("Name"));
        headerGrid.Children.Add(nameText);

        var primaryBadge = new Card
        {
            Margin = new Thickness(6, 0, 0, 0),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center,
            Background = new SolidColorBrush(Color.FromUInt32(0xAA059669)),
            BorderThickness = new Thickness(0, 0, 0, 0),
        };
        Grid.SetColumn(primaryBadge, 2);
        // The badge is visible only while IsPrimary is true, so non-primary rows show just the
        // icon and name.
        primaryBadge.Bind(Visual.IsVisibleProperty, new Binding("IsPrimary"));
        var primaryPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        primaryBadge.Content = primaryPanel;
        primaryPanel.Children.Add(
            new Icon
            {
                FontSize = 9,
                Foreground = Brushes.White,
                Value = "fa-solid fa-star",
            }
        );
        primaryPanel.Children.Add(
            new TextBlock
            {
                FontSize = 10,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.White,
                Text = "Primary",
            }
        );
        headerGrid.Children.Add(primaryBadge);

        // Details: size and format tags with download button
        var detailsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        rowPanel.Children.Add(detailsGrid);

        var tagsPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        detailsGrid.Children.Add(tagsPanel);

        var sizeCard = new Card { Padding = new Thickness(6, 2, 6, 2) };
        // The size pill is shown only when HasSize is true, so a file with no known size shows no
        // empty tag.
        sizeCard.Bind(Visual.IsVisibleProperty, new Binding("HasSize"));
        var sizePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        sizeCard.Content = sizePanel;
        var sizeIcon = new Icon { VerticalAlignment = VerticalAlignment.Center, FontSize = 10 };
        sizeIcon.Bind(Icon.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        sizeIcon.Value = "fa-solid fa-weight-hanging";
        sizePanel.Children.Add(sizeIcon);
        var sizeText = new TextBlock { FontSize = 11 };
        sizeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        sizeText.Bind(TextBlock.TextProperty, new Binding("FormattedSize"));
        sizePanel.Children.Add(sizeText);
        tagsPanel.Children.Add(sizeCard);

        var formatCard = new Card { Padding = new Thickness(6, 2, 6, 2) };
        // StringConverters.IsNotNullOrEmpty hides the format pill for both null and "" formats,
        // not only for null.
        formatCard.Bind(
            Visual.IsVisibleProperty,
            new Binding("Format") { Converter = StringConverters.IsNotNullOrEmpty }
        );
        var formatText = new TextBlock { FontSize = 11 };
        formatCard.Content = formatText;
        formatText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        formatText.Bind(TextBlock.TextProperty, new Binding("Format"));
        tagsPanel.Children.Add(formatCard);

        var downloadButton = new Button { Padding = new Thickness(10, 4, 10, 4) };
        Grid.SetColumn(downloadButton, 1);
        downloadButton.Classes.Add("accent");
        // The row's DataContext is the file item, not the page view model, so the command is
        // resolved through this page's DataContext.
        downloadButton.Bind(
            Button.CommandProperty,
            new Binding("DataContext.DownloadFileCommand") { Source = this }
        );
        // An empty Binding() passes the row's DataContext itself, the file item, as the parameter,
        // which tells the page-level command which file was clicked.
        downloadButton.Bind(Button.CommandParameterProperty, new Binding());
        downloadButton.CornerRadius = new CornerRadius(4, 4, 4, 4);
        ToolTip.SetTip(downloadButton, "Download this file");
        var downloadPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        downloadButton.Content = downloadPanel;
        downloadPanel.Children.Add(
            new Icon
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                Value = "fa-solid fa-download",
            }
        );
        downloadPanel.Children.Add(
            new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Text = "Download",
            }
        );
        detailsGrid.Children.Add(downloadButton);

        // SHA256 hash, click to copy
        var hashButton = new Button
        {
            Padding = new Thickness(6, 4, 6, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        hashButton.Classes.Add("transparent");
        // Uses the same route through the page DataContext as the download button. The file item
        // again goes in as the parameter on the next binding.
        hashButton.Bind(
            Button.CommandProperty,
            new Binding("DataContext.CopySha256Command") { Source = this }
        );
        hashButton.Bind(Button.CommandParameterProperty, new Binding());
        hashButton.CornerRadius = new CornerRadius(4, 4, 4, 4);
        // The whole hash button disappears when Sha256 is null or empty, so a file without a hash
        // offers no copy action at all.
        hashButton.Bind(
            Visual.IsVisibleProperty,
            new Binding("Sha256") { Converter = StringConverters.IsNotNullOrEmpty }
        );
        ToolTip.SetTip(hashButton, "Click to copy SHA256");
        rowPanel.Children.Add(hashButton);

        // The label and copy icon keep their natural width. The hash in the middle column gets the
        // rest and is trimmed with an ellipsis rather than wrapped, so a 64-character hash stays
        // on one line.
        var hashGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        hashButton.Content = hashGrid;

        var hashLabel = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 10,
            FontWeight = FontWeight.SemiBold,
        };
        Grid.SetColumn(hashLabel, 0);
        hashLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        hashLabel.Text = "SHA256";
        hashGrid.Children.Add(hashLabel);

        var hashText = new TextBlock
        {
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Cascadia Code,Consolas,Menlo,Monospace,DejaVu Sans Mono,monospace"),
            FontSize = 10,
        };
        Grid.SetColumn(hashText, 1);
        hashText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        hashText.Bind(TextBlock.TextProperty, new Binding("Sha256"));
        hashText.TextTrimming = TextTrimming.CharacterEllipsis;
        hashGrid.Children.Add(hashText);

        var copyIcon = new Icon { VerticalAlignment = VerticalAlignment.Center, FontSize = 11 };
        Grid.SetColumn(copyIcon, 2);
        copyIcon.Bind(Icon.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        copyIcon.Value = "fa-regular fa-copy";
        hashGrid.Children.Add(copyIcon);

        // Mirrors
        var mirrorsPanel = new StackPanel();
        // "!!" negates twice to turn the count into a boolean: a Count of 0 hides the whole
        // section, label included, and a Count of 3 shows it.
        mirrorsPanel.Bind(Visual.IsVisibleProperty, new Binding("!!Mirrors.Count"));
        mirrorsPanel.Orientation = Orientation.Vertical;
        mirrorsPanel.Spacing = 4;
        rowPanel.Children.Add(mirrorsPanel);

        var mirrorsLabel = new TextBlock { FontSize = 10, FontWeight = FontWeight.SemiBold };
        mirrorsLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        mirrorsLabel.Text = "DOWNLOAD FROM";
        mirrorsPanel.Children.Add(mirrorsLabel);

        var mirrorsRepeater = new ItemsRepeater();
        mirrorsRepeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("Mirrors"));
        // Mirror buttons run left to right with 4-pixel gaps and wrap to a new line when the row
        // runs out of width.
        mirrorsRepeater.Layout = new WrapLayout
        {
            HorizontalSpacing = 4,
            Orientation = Orientation.Horizontal,
            VerticalSpacing = 4,
        };
        // The factory arguments are ignored. Each mirror row picks up its mirror object as
        // DataContext from the repeater, so BuildOpenInBrowserButton needs no parameter.
        mirrorsRepeater.ItemTemplate = new FuncDataTemplate<CivArchiveFileMirror>((_, _) => BuildOpenInBrowserButton());
        mirrorsPanel.Children.Add(mirrorsRepeater);

        // The outer border is the whole row. Its DataContext comes from wherever the caller
        // attaches it.
        return border;
    }
}
