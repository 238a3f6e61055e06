/*
 * Builds, entirely in code, the fixed-width card for one model: a button whose grid holds a check
 * box with the model name, a lock icon and a menu button. Every value is bound by path to the
 * card's data context, so any item view model with these properties can drive it. The card's
 * right-click menu and its menu button each get a flyout from CreateLinksFlyout, whose entries
 * pass a bound URL to the shared open-URL command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Helpers;

namespace StabilityMatrix.Avalonia.Views;

/// <summary>
/// The Hugging Face browser page; this part builds the card of one model in a category.
/// </summary>
public partial class HuggingFacePage : UserControlBase
{
    /// <summary>
    /// Builds the selectable card shown for a single model.
    /// </summary>
    internal static Control CreateItemContent()
    {
        var button = new Button
        {
            MinWidth = 300,
            MaxWidth = 300,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(8),
            ContextFlyout = CreateLinksFlyout(Symbol.Document)
        };
        // Clicking anywhere on the card runs the toggle command, and the check box below reflects
        // the resulting IsSelected state.
        button.Bind(Button.CommandProperty, new Binding("ToggleSelectedCommand"));
        // The leading ! negates the bound value, so an installed model's card cannot be clicked or
        // toggled.
        button.Bind(InputElement.IsEnabledProperty, new Binding("!IsInstalled"));

        // The star column gives the name all the width left after the lock icon and menu button
        // take their natural size.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };

        // MaxWidth and ellipsis trimming keep a long name on one line, and the tooltip bound below
        // shows it in full.
        var nameText = new TextBlock
        {
            MaxWidth = 225,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Item.ModelName"));
        nameText.Bind(ToolTip.TipProperty, new Binding("Item.ModelName"));

        var checkBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Content = nameText };
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        grid.Children.Add(checkBox);

        var lockIcon = new Icon { Margin = new Thickness(0, 0, 4, 0), Value = "fa-solid fa-lock" };
        Grid.SetColumn(lockIcon, 1);
        lockIcon.Bind(Visual.IsVisibleProperty, new Binding("Item.LoginRequired"));
        // This tip is a fixed resource string, unlike the bound name tooltip.
        ToolTip.SetTip(lockIcon, Languages.Resources.Label_LoginRequired);
        grid.Children.Add(lockIcon);

        var moreButton = new Button
        {
            Width = 24,
            Margin = new Thickness(0, 4, 4, 0),
            Padding = new Thickness(4),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalContentAlignment = HorizontalAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Top,
            BorderThickness = new Thickness(0),
            Flyout = CreateLinksFlyout(Symbol.List),
            Content = new SymbolIcon { FontSize = 18, Symbol = Symbol.MoreVertical }
        };
        Grid.SetColumn(moreButton, 2);
        moreButton.Classes.Add("transparent");
        moreButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsInstalled"));
        grid.Children.Add(moreButton);

        button.Content = grid;
        return button;
    }

    /// <summary>
    /// Returns a new flyout on each call, so the card and its menu button never share one instance;
    /// only the license entry's icon differs.
    /// </summary>
    private static MenuFlyout CreateLinksFlyout(Symbol licenseSymbol)
    {
        var flyout = new MenuFlyout();
        flyout.Items.Add(
            CreateLinkItem("RepoUrl", Languages.Resources.Action_OpenOnHuggingFace, Symbol.Open)
        );
        flyout.Items.Add(CreateLinkItem("LicenseUrl", Languages.Resources.Label_License, licenseSymbol));
        return flyout;
    }

    private static MenuItem CreateLinkItem(string urlPath, string header, Symbol symbol)
    {
        var item = new MenuItem
        {
            Command = IOCommands.OpenUrlCommand,
            Header = header,
            Icon = new SymbolIcon { Symbol = symbol }
        };
        // The parameter is bound by property path, so each entry opens the URL its data context
        // holds under that name.
        item.Bind(MenuItem.CommandParameterProperty, new Binding(urlPath));
        return item;
    }
}
