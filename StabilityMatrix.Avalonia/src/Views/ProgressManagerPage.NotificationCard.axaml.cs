/*
 * Builds the visual for one progress notification entirely in code: a rounded Border holding a
 * grid whose top row shows a status dot, the title with an optional message preview, a timestamp
 * and two icon buttons, and whose second row holds expandable details. Almost everything shown
 * (opacity, colours, text, visibility, commands) comes from bindings against whatever DataContext
 * the card receives. CreateIconButton supplies both header buttons, so they share styling and
 * tooltip handling. ProgressRingSizeConverter scales a numeric value into a size factor.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Core.Models.Progress;
using ClickEvent = Avalonia.Interactivity.RoutedEventArgs;

namespace StabilityMatrix.Avalonia.Views;

public partial class ProgressManagerPage : UserControlBase
{

    /// <summary>
    /// Each read of this property creates a new converter instance. The result is 0.10 + value /
    /// 50, so 50 gives 1.1 and 95 gives 2.0; the stated maximum only holds for inputs up to 95.
    /// </summary>
    public static FuncValueConverter<double, double> ProgressRingSizeConverter =>
        // Max 2.0
        new(value => (0.10f + value / 50));

    /// <summary>
    /// Builds one notification card in code. Every binding path is resolved against the card's DataContext,
    /// so the bound item must expose these property and command names or the bindings fail quietly.
    /// </summary>
    private static Border BuildNotificationCard()
    {
        // Binding Opacity on the outer Border fades the whole card, children included, from the
        // single DisplayOpacity value.
        var card = new Border
        {
            Margin = new Thickness(4),
            Padding = new Thickness(8),
            Background = new ImmutableSolidColorBrush(0x22000000),
            BorderBrush = new ImmutableSolidColorBrush(0x33000000),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(8),
            [!Visual.OpacityProperty] = new Binding("DisplayOpacity"),
        };

        // The middle star column takes all remaining width, so a long title trims with an ellipsis
        // instead of pushing the timestamp and buttons out of view; row 0 is the header and row 1
        // the details area.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        // The grid is attached before its children are added; this order is harmless because
        // children added later still show inside the card.
        card.Child = grid;

        // Status indicator
        grid.Children.Add(
            new Ellipse
            {
                [Grid.RowProperty] = 0,
                [Grid.ColumnProperty] = 0,
                Width = 10,
                Height = 10,
                Margin = new Thickness(0, 6, 8, 0),
                VerticalAlignment = VerticalAlignment.Top,
                [!Shape.FillProperty] = new Binding("StatusBrush"),
                [!Visual.IsVisibleProperty] = new Binding("ShowStatusIndicator"),
            }
        );

        // Title and message preview
        grid.Children.Add(
            new StackPanel
            {
                [Grid.RowProperty] = 0,
                [Grid.ColumnProperty] = 1,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        // OneWay keeps the text read-only from the item's side; with NoWrap and
                        // ellipsis trimming the title never grows beyond one line.
                        [!TextBlock.TextProperty] = new Binding("Title") { Mode = BindingMode.OneWay },
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        TextWrapping = TextWrapping.NoWrap,
                    },
                    new TextBlock
                    {
                        FontSize = 11,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                            "TextFillColorSecondaryBrush"
                        ),
                        [!Visual.IsVisibleProperty] = new Binding("ShowMessagePreview"),
                        MaxLines = 2,
                        [!TextBlock.TextProperty] = new Binding("Message") { Mode = BindingMode.OneWay },
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        TextWrapping = TextWrapping.Wrap,
                    },
                },
            }
        );

        // Time and buttons
        grid.Children.Add(
            new StackPanel
            {
                [Grid.RowProperty] = 0,
                [Grid.ColumnProperty] = 2,
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new TextBlock
                    {
                        // The 8-pixel right margin separates the timestamp from the buttons. The
                        // dynamic resource brush re-resolves when the theme changes, unlike a
                        // fixed colour.
                        Margin = new Thickness(0, 0, 8, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 10,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                            "TextFillColorTertiaryBrush"
                        ),
                        [!TextBlock.TextProperty] = new Binding("TimestampText")
                        {
                            Mode = BindingMode.OneWay,
                        },
                    },
                    CreateIconButton(
                        "ToggleDetailsCommand",
                        Languages.Resources.Action_ToggleDetails,
                        Symbol.ChevronDown
                    ),
                    CreateIconButton("DismissCommand", Languages.Resources.Action_Dismiss, Symbol.Dismiss),
                },
            }
        );

        // Details
        var actionButton = new Button
        {
            [!Button.CommandProperty] = new Binding("ActionCommand"),
            [!ContentControl.ContentProperty] = new Binding("ActionText"),
            [!Visual.IsVisibleProperty] = new Binding("HasAction"),
        };
        // The accent style class gives the optional action button a prominent look, set apart from
        // the transparent header buttons.
        actionButton.Classes.Add("accent");

        // Spanning all three columns lets the details use the full card width under the header,
        // and the whole block is shown or hidden as one unit through IsExpanded.
        grid.Children.Add(
            new StackPanel
            {
                [Grid.RowProperty] = 1,
                [Grid.ColumnProperty] = 0,
                [Grid.ColumnSpanProperty] = 3,
                Margin = new Thickness(0, 8, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
                Spacing = 6,
                Children =
                {
                    new TextBlock
                    {
                        // This is the full, wrapping form of the same Message shown as a two-line
                        // preview above, so both can appear at once when ShowMessagePreview and
                        // HasMessage are both true.
                        [!Visual.IsVisibleProperty] = new Binding("HasMessage"),
                        [!TextBlock.TextProperty] = new Binding("Message") { Mode = BindingMode.OneWay },
                        TextWrapping = TextWrapping.Wrap,
                    },
                    actionButton,
                },
            }
        );

        // The card is returned without a DataContext; its bindings only resolve once one is set or
        // inherited from the hosting container.
        return card;
    }

    /// <summary>
    /// Only the command is bound; the tooltip is a plain string taken from the resources at call
    /// time, so it keeps whatever language was active when the card was built.
    /// </summary>
    private static Button CreateIconButton(string commandPath, string tip, Symbol symbol)
    {
        var button = new Button
        {
            [!Button.CommandProperty] = new Binding(commandPath),
            Content = new SymbolIcon { Symbol = symbol },
        };
        // The transparent-full style class keeps these icon buttons visually light next to the
        // card content.
        button.Classes.Add("transparent-full");
        ToolTip.SetTip(button, tip);
        return button;
    }
}
