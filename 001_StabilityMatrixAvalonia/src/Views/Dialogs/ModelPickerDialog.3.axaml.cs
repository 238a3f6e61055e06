using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Labs.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.VendorLabs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class ModelPickerDialog
{
    /// <summary>
    /// A list row (the row ModelPickerDialog.axaml describes): preview with its placeholder and NSFW
    /// overlay, names, the path and the chips; a double tap confirms the model.
    /// </summary>
    private Control CreateModelListItem()
    {
        var card = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(2),
            Padding = new Thickness(8),
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(4),
            Cursor = new Cursor(StandardCursorType.Hand),
            Classes = { "model-list-card" },
        };
        var action = new InvokeCommandAction();
        action.Bind(InvokeCommandAction.CommandProperty, new Binding("DataContext.ConfirmModelCommand") { Source = this }, card);
        action.Bind(InvokeCommandAction.CommandParameterProperty, new Binding(), card);
        var trigger = new EventTriggerBehavior { EventName = "DoubleTapped" };
        trigger.Actions.Add(action);
        Interaction.GetBehaviors(card).Add(trigger);

        var image = new BetterAsyncImage
        {
            Width = 56,
            Height = 56,
            CornerRadius = new CornerRadius(6),
            Stretch = Stretch.UniformToFill,
            [!IsVisibleProperty] = new Binding("Local.PreviewImagePath")
            {
                Converter = this.FindResource("FileExistsConverter") as IValueConverter,
                FallbackValue = false,
            },
            [!BetterAsyncImage.SourceProperty] = new Binding("Local.PreviewImagePath")
            {
                Converter = this.FindResource("FileUriConverter") as IValueConverter,
            },
        };
        RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.HighQuality);

        var placeholder = new Border
        {
            Width = 56,
            Height = 56,
            CornerRadius = new CornerRadius(6),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("ControlFillColorSecondaryBrush"),
            [!IsVisibleProperty] = new MultiBinding
            {
                Converter = BoolConverters.Or,
                Bindings =
                {
                    new Binding("Local.PreviewImagePath") { Converter = this.FindResource("FileNotExistsConverter") as IValueConverter },
                    new Binding("State")
                    {
                        Source = image,
                        Converter = this.FindResource("EnumToBooleanConverter") as IValueConverter,
                        ConverterParameter = AsyncImageState.Failed,
                    },
                },
            },
            Child = new SymbolIcon { FontSize = 20, Symbol = Symbol.Image },
        };

        var nsfwOverlay = new Border
        {
            Width = 56,
            Height = 56,
            CornerRadius = new CornerRadius(6),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("SolidBackgroundFillColorBaseBrush"),
            [!IsVisibleProperty] = new MultiBinding
            {
                Converter = this.FindResource("ModelPickerNsfwOverlayVisibilityConverter") as IMultiValueConverter,
                Bindings =
                {
                    new Binding("DataContext.ShowNsfw") { Source = this },
                    new Binding("Local.ConnectedModelInfo.Nsfw"),
                    new Binding("Local.PreviewImagePath"),
                    new Binding("State") { Source = image },
                },
            },
            Child = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 10,
                FontWeight = FontWeight.SemiBold,
                Text = "NSFW",
            },
        };

        TextBlock Line(string path, double? fontSize, string? brush) =>
            new()
            {
                FontSize = fontSize ?? 14,
                FontWeight = brush is null ? FontWeight.SemiBold : FontWeight.Normal,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                [!TextBlock.TextProperty] = new Binding(path) { FallbackValue = "" },
                [!TextBlock.ForegroundProperty] = brush is null
                    ? new DynamicResourceExtension("TextFillColorPrimaryBrush")
                    : new DynamicResourceExtension(brush),
            };

        var texts = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2,
            Children =
            {
                Line("Local.DisplayName", null, null),
                Line("Local.ConnectedModelInfo.VersionName", 12, "TextFillColorSecondaryBrush"),
                Line("RelativePath", 11, "TextFillColorTertiaryBrush"),
                new ContentControl
                {
                    Margin = new Thickness(0, 4, 0, -4),
                    [!ContentProperty] = new Binding(),
                    ContentTemplate = this.FindResource("ModelChipsTemplate") as IDataTemplate,
                },
            },
        };

        card.Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            ColumnSpacing = 12,
            Children = { image, placeholder, nsfwOverlay, texts },
        };
        return card;
    }
}
