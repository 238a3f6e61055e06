using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : UserControlBase
{
    private static KiloFormatterStringConverter CreateKiloFormatterStringConverter()
    {
        return new KiloFormatterStringConverter();
    }

    private static ObjectEqualsConverter CreateObjectEqualsConverter()
    {
        return new ObjectEqualsConverter();
    }

    private StandardUICommand CreateDownloadModelToDefaultLocationCommand()
    {
        var command = new StandardUICommand();
        // Binding with this page as anchor forwards to the view model's command through the page
        // DataContext.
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
        // The command is looked up from resources at creation time, so the page resource must
        // already be defined when the item is built.
        var item = new MenuFlyoutItem
        {
            Command = this.FindResource("DownloadModelToLocationCommand") as ICommand
        };
        // The empty binding passes the item's DataContext, the location entry, as the command
        // parameter.
        item.Bind(MenuFlyoutItem.CommandParameterProperty, new Binding());
        item.Bind(MenuFlyoutItem.TextProperty, new Binding("DownloadModelToLocationCommand"));
        return item;
    }

    private static Card CreateTagCard()
    {
        var card = new Card { Padding = new Thickness(8, 2, 8, 2) };

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        card.Content = panel;

        var icon = new Icon { VerticalAlignment = VerticalAlignment.Center, FontSize = 10 };
        icon.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        icon.Value = "fa-solid fa-tag";
        panel.Children.Add(icon);

        var textBlock = new TextBlock { FontSize = 12, FontWeight = FontWeight.Light };
        // The empty binding shows the tag item itself as the chip's text.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        textBlock.TextAlignment = TextAlignment.Center;
        panel.Children.Add(textBlock);

        return card;
    }

    private Grid CreateTriggerWordGrid()
    {
        var grid = new Grid();

        var button = new Button { Padding = new Thickness(12, 6, 12, 6) };
        grid.Children.Add(button);
        // The button's own DataContext is the trigger word, so the command is reached through the
        // element named "Root"; the empty CommandParameter binding passes the word itself.
        button.Bind(Button.CommandProperty, new Binding("DataContext.CopyTriggerWordCommand") { ElementName = "Root" });
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ContentControl.ContentProperty, new Binding("CopyTriggerWordResult"));
        button.CornerRadius = new CornerRadius(14);

        var border = new Border();
        grid.Children.Add(border);
        border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("SystemAccentColor"));
        border.BorderThickness = new Thickness(2);
        // Matches the button's corner radius so the outline traces its rounded edge.
        border.CornerRadius = new CornerRadius(14);
        // The border sits over the button in the same grid cell, so it must ignore hit testing or
        // it would swallow clicks meant for the button.
        border.IsHitTestVisible = false;

        // The outline shows only when the converter judges the two bound values equal, so a copy
        // button is highlighted when the item's IsModelInstalled value matches the selected
        // image's ModelFile.
        var visibility = new MultiBinding
        {
            Converter = this.FindResource("ObjectEqualsConverter") as IMultiValueConverter
        };
        visibility.Bindings.Add(new Binding("IsModelInstalled"));
        visibility.Bindings.Add(
            new Binding("DataContext.SelectedImage.LocalImagePath.ModelFile") { ElementName = "Root" }
        );
        border.Bind(Visual.IsVisibleProperty, visibility);

        return grid;
    }
}
