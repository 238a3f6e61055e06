/*
 * Builds in code the cards the extension browser shows for installed extensions, extensions from
 * the index, and extensions saved in a pack. Each card is a transparent button wrapping a Card.
 * The Card holds a two-column grid: on the left, a stack of text lines whose DataContext is
 * rebound to the wrapper's Item; on the right, a check box bound to IsSelected. Clicking the
 * button runs ToggleIsSelectedCommand on the wrapper. The index and pack cards hand their lines to
 * BuildSelectableCard, while the installed card builds the same shell inline and adds a row of
 * link and version buttons.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;
using SpacedGridControl.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Core.Models.Packages.Extensions;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageExtensionBrowserView : UserControlBase
{
    /// <summary>
    /// Builds the installed-extension card, where Item carries a Definition (title, description,
    /// reference) and a Version. It has the same button, card, grid and check box shell as
    /// BuildSelectableCard, plus a links row under the text.
    /// </summary>
    private Control BuildInstalledExtensionCard()
    {
        var selectButton = new Button
        {
            Margin = new Thickness(4, 0, 0, 8),
            Padding = new Thickness(-5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent
        };
        selectButton.Classes.Add("transparent-full");
        // This binding and the check box's IsSelected binding resolve against the wrapper, because
        // only infoPanel below has its DataContext moved to Item.
        selectButton.Bind(Button.CommandProperty, new Binding("ToggleIsSelectedCommand"));
        selectButton.CornerRadius = new CornerRadius(8);

        var card = new Card { Margin = new Thickness(4), Padding = new Thickness(12) };
        card.Classes.Add("transparent-full");
        card.CornerRadius = new CornerRadius(8);
        selectButton.Content = card;

        var grid = new SpacedGrid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Content = grid;

        var infoPanel = new StackPanel();
        grid.Children.Add(infoPanel);
        // Everything added inside infoPanel, including the links row, binds relative to Item from
        // here on. That is why the paths below start at Definition or Version.
        infoPanel.Bind(DataContextProperty, new Binding("Item"));
        infoPanel.Orientation = Orientation.Vertical;
        infoPanel.Spacing = 4;

        var titleText = new TextBlock { FontSize = 16, FontWeight = FontWeight.Light };
        titleText.Bind(TextBlock.TextProperty, new Binding("Definition.Title"));
        infoPanel.Children.Add(titleText);

        var versionText = new TextBlock { FontSize = 13 };
        versionText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("TextFillColorTertiaryBrush")
        );
        // The empty fallback shows a blank line instead of an error value when the path cannot be
        // resolved.
        versionText.Bind(TextBlock.TextProperty, new Binding("Version") { FallbackValue = "" });
        infoPanel.Children.Add(versionText);

        var descriptionText = new TextBlock { FontSize = 13, FontWeight = FontWeight.Light };
        descriptionText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("TextFillColorSecondary")
        );
        descriptionText.Bind(
            TextBlock.TextProperty,
            new Binding("Definition.Description") { FallbackValue = "" }
        );
        descriptionText.TextWrapping = TextWrapping.Wrap;
        infoPanel.Children.Add(descriptionText);

        var linksPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        infoPanel.Children.Add(linksPanel);

        var sourceLinkButton = new HyperlinkIconButton
        {
            Margin = new Thickness(0),
            Padding = new Thickness(8),
            Content = "GitHub"
        };
        sourceLinkButton.Bind(
            HyperlinkIconButton.NavigateUriProperty,
            new Binding("Definition.Reference") { FallbackValue = "" }
        );
        linksPanel.Children.Add(sourceLinkButton);

        var changeVersionButton = new Button
        {
            Margin = new Thickness(8, 0, 8, 0),
            Padding = new Thickness(8)
        };
        linksPanel.Children.Add(changeVersionButton);
        changeVersionButton.Classes.Add("transparent-full");
        // The command is looked up once, when the card is built, from this view's resources. If no
        // resource of that key is found, or it is not an ICommand, the cast yields null and the
        // button does nothing.
        changeVersionButton.Command = this.FindResource("SetExtensionVersionCommand") as ICommand;
        // The button sits inside infoPanel, so "." passes the installed Item itself, not the
        // selection wrapper, as the command parameter.
        changeVersionButton.Bind(Button.CommandParameterProperty, new Binding("."));
        changeVersionButton.Bind(
            Button.ForegroundProperty,
            new DynamicResourceExtension("HyperlinkButtonForeground")
        );

        var changeVersionContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        changeVersionButton.Content = changeVersionContent;

        var changeVersionIcon = new Icon();
        changeVersionIcon.Bind(
            Icon.ForegroundProperty,
            new DynamicResourceExtension("HyperlinkButtonForeground")
        );
        changeVersionIcon.Value = "fa-solid fa-code-compare";
        changeVersionContent.Children.Add(changeVersionIcon);

        var changeVersionText = new TextBlock();
        changeVersionText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("HyperlinkButtonForeground")
        );
        changeVersionText.Text = "Change Version";
        changeVersionContent.Children.Add(changeVersionText);

        var selectedCheckBox = new CheckBox
        {
            Margin = new Thickness(0, 0, 16, 0),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        grid.Children.Add(selectedCheckBox);
        // Column 1 is the Auto column, so the check box takes only its own width at the right, and
        // the star column gives the text the rest.
        Grid.SetColumn(selectedCheckBox, 1);
        selectedCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));

        return selectButton;
    }

    /// <summary>
    /// Builds the card for one extension of the index: its title, author, description and page link,
    /// with the same click-to-select shell as the installed card.
    /// </summary>
    private Control BuildAvailableExtensionCard(SelectableItem<PackageExtension> item)
    {
        // The [!Property] initializer binds the property inline. These controls are later placed
        // in the Item-bound panel, so the paths read straight off the extension: "Title" here,
        // where the installed card uses "Definition.Title".
        var titleText = new TextBlock { FontSize = 16, FontWeight = FontWeight.Light, [!TextBlock.TextProperty] = new Binding("Title") };
        var authorText = new TextBlock { FontSize = 13, [!TextBlock.TextProperty] = new Binding("Author") { FallbackValue = "" } };
        authorText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        var descriptionText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.Light,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Description") { FallbackValue = "" }
        };
        descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        var sourceLinkButton = new HyperlinkIconButton { Margin = new Thickness(0), Padding = new Thickness(8), Content = "GitHub" };
        sourceLinkButton.Bind(HyperlinkIconButton.NavigateUriProperty, new Binding("Reference") { FallbackValue = "" });
        // The order of the arguments is the top-to-bottom order of the lines on the card.
        return BuildSelectableCard(titleText, authorText, descriptionText, sourceLinkButton);
    }

    /// <summary>
    /// Builds the card for one extension of a pack: its title and the version saved with it.
    /// </summary>
    private Control BuildPackExtensionCard()
    {
        var titleText = new TextBlock { FontSize = 16, FontWeight = FontWeight.Light, [!TextBlock.TextProperty] = new Binding("Extension.Title") };
        // TargetNullValue applies when Version resolves but is null, so a pack entry without a
        // saved version reads "Latest". FallbackValue would only cover a path that fails to
        // resolve.
        var versionText = new TextBlock { FontSize = 13, [!TextBlock.TextProperty] = new Binding("Version") { TargetNullValue = "Latest" } };
        versionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        return BuildSelectableCard(titleText, versionText);
    }

    /// <summary>
    /// A card whose click toggles IsSelected, showing the item's lines (bound on Item) beside its check box.
    /// </summary>
    private static Control BuildSelectableCard(params Control[] lines)
    {
        var infoPanel = new StackPanel { Orientation = Orientation.Vertical, Spacing = 4 };
        infoPanel.Bind(DataContextProperty, new Binding("Item"));
        // An empty params array yields a card with only the check box.
        infoPanel.Children.AddRange(lines);

        var selectedCheckBox = new CheckBox { Margin = new Thickness(0, 0, 16, 0), HorizontalAlignment = HorizontalAlignment.Right };
        // Setting the attached column before the grid exists is fine; the grid reads it once the
        // box is a child. infoPanel keeps the default column 0.
        Grid.SetColumn(selectedCheckBox, 1);
        selectedCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));

        var card = new Card
        {
            Margin = new Thickness(4),
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(8),
            Content = new SpacedGrid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { infoPanel, selectedCheckBox } }
        };
        card.Classes.Add("transparent-full");

        var selectButton = new Button
        {
            Margin = new Thickness(4, 0, 0, 8),
            Padding = new Thickness(-5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Background = Brushes.Transparent,
            BorderBrush = Brushes.Transparent,
            CornerRadius = new CornerRadius(8),
            Content = card
        };
        selectButton.Classes.Add("transparent-full");
        // The command binding resolves on the wrapper, so a click anywhere on the card flips
        // IsSelected, and the check box shows the new state through its own binding.
        selectButton.Bind(Button.CommandProperty, new Binding("ToggleIsSelectedCommand"));
        return selectButton;
    }
}
