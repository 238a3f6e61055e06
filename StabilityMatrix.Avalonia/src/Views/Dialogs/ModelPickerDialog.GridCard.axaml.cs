/*
 * Builds the grid card for one model in the picker in code, and binds each part either to the item
 * the card shows or to the dialog's view model. BuildModelGridCard puts a fixed-size card and a
 * selection outline side by side in one root grid. Inside the card, the preview image,
 * placeholder, NSFW cover and chips share the top row, and the name and file labels sit below
 * them. Tap and double-tap are routed through CreateCommandTrigger to commands found on an
 * ancestor ItemsRepeater. Converters and the chips template are looked up with FindResource from
 * resources this control can reach when the card is built.
 */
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
using FAControls = FluentAvalonia.UI.Controls;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.VendorLabs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class ModelPickerDialog : UserControlBase
{
    /// <summary>
    /// Returns a new, unshared control tree on each call. Bindings without a Source resolve against
    /// the card's DataContext, which is the model item. Bindings with Source = this read the
    /// dialog's own DataContext instead.
    /// </summary>
    private Control BuildModelGridCard()
    {
        // The fixed 188x272 size keeps cards uniform in the grid. The card has 8px padding on each
        // side, leaving 172px of width for the square 172px image row.
        var root = new Grid { Width = 188, Height = 272 };

        var card = new Border
        {
            Padding = new Thickness(8),
            ClipToBounds = true,
            CornerRadius = new CornerRadius(6),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        // The class name lets styles target the card without naming the control.
        card.Classes.Add("model-grid-card");
        var behaviors = Interaction.GetBehaviors(card);
        // A single tap selects the item, and a double tap confirms it. Both commands receive the
        // item as their parameter.
        behaviors.Add(CreateCommandTrigger("Tapped", "DataContext.SelectModelCommand", card));
        behaviors.Add(CreateCommandTrigger("DoubleTapped", "DataContext.ConfirmModelCommand", card));
        root.Children.Add(card);

        // The lower row gets what is left of the height: 272 minus 16 of padding, minus 172 for
        // the image row, minus 8 of spacing leaves 76px for the labels.
        var content = new Grid
        {
            RowDefinitions = new RowDefinitions
            {
                new RowDefinition(172, GridUnitType.Pixel),
                new RowDefinition(1, GridUnitType.Star)
            },
            RowSpacing = 8
        };
        card.Child = content;

        // Preview image
        var previewImage = new BetterAsyncImage
        {
            Name = "GridPreviewImage",
            CornerRadius = new CornerRadius(6),
            Stretch = Stretch.UniformToFill
        };
        Grid.SetRow(previewImage, 0);
        // The image shows only when the preview file exists. If the path cannot be resolved, for
        // example because Local is null, the "False" fallback keeps it hidden.
        previewImage.Bind(
            Visual.IsVisibleProperty,
            new Binding("Local.PreviewImagePath")
            {
                Converter = this.FindResource("FileExistsConverter") as IValueConverter,
                FallbackValue = "False"
            }
        );
        RenderOptions.SetBitmapInterpolationMode(previewImage, BitmapInterpolationMode.HighQuality);
        // The converter turns the local path into a file URI for the async loader. An empty
        // fallback leaves the image with no source.
        previewImage.Bind(
            BetterAsyncImage.SourceProperty,
            new Binding("Local.PreviewImagePath")
            {
                Converter = this.FindResource("FileUriConverter") as IValueConverter,
                FallbackValue = ""
            }
        );
        // Children that share a grid cell are drawn in the order they are added. The placeholder
        // therefore covers the image, the NSFW cover sits over both, and the chips are drawn on
        // top.
        content.Children.Add(previewImage);

        // Placeholder when the image is missing or failed to load
        var placeholder = new Border { CornerRadius = new CornerRadius(6) };
        Grid.SetRow(placeholder, 0);
        placeholder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ControlFillColorSecondaryBrush"));
        // Or combines both inputs, so the placeholder appears when the file is missing or when the
        // image reports that loading failed. Either condition alone is enough.
        placeholder.Bind(
            Visual.IsVisibleProperty,
            new MultiBinding
            {
                Converter = BoolConverters.Or,
                Bindings =
                {
                    new Binding("Local.PreviewImagePath")
                    {
                        Converter = this.FindResource("FileNotExistsConverter") as IValueConverter
                    },
                    new Binding("State")
                    {
                        Source = previewImage,
                        Converter = this.FindResource("EnumToBooleanConverter") as IValueConverter,
                        ConverterParameter = AsyncImageState.Failed
                    }
                }
            }
        );
        var placeholderIcon = new SymbolIcon { FontSize = 24, Symbol = Symbol.ImageOff };
        placeholderIcon.Bind(
            FAControls.FAIconElement.ForegroundProperty,
            new DynamicResourceExtension("TextFillColorTertiaryBrush")
        );
        placeholder.Child = placeholderIcon;
        content.Children.Add(placeholder);

        // NSFW overlay
        var nsfwOverlay = new Border { CornerRadius = new CornerRadius(6) };
        Grid.SetRow(nsfwOverlay, 0);
        nsfwOverlay.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SolidBackgroundFillColorBaseBrush"));
        // The converter decides visibility from four inputs: the dialog's ShowNsfw setting, the
        // model's Nsfw flag, the preview path and the image's load state. A change to any of them
        // re-evaluates the result.
        nsfwOverlay.Bind(
            Visual.IsVisibleProperty,
            new MultiBinding
            {
                Converter = this.FindResource("ModelPickerNsfwOverlayVisibilityConverter") as IMultiValueConverter,
                Bindings =
                {
                    new Binding("DataContext.ShowNsfw") { Source = this },
                    new Binding("Local.ConnectedModelInfo.Nsfw"),
                    new Binding("Local.PreviewImagePath"),
                    new Binding("State") { Source = previewImage }
                }
            }
        );

        var nsfwPanel = new StackPanel
        {
            Margin = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 4
        };
        nsfwOverlay.Child = nsfwPanel;

        var nsfwIcon = new SymbolIcon
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 20,
            Symbol = Symbol.ImageOff
        };
        nsfwIcon.Bind(
            FAControls.FAIconElement.ForegroundProperty,
            new DynamicResourceExtension("TextFillColorSecondaryBrush")
        );
        nsfwPanel.Children.Add(nsfwIcon);

        var nsfwLabel = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Text = "NSFW Hidden"
        };
        nsfwLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        nsfwPanel.Children.Add(nsfwLabel);

        // Showing the name under the cover keeps a hidden model recognisable. It is limited to two
        // trimmed lines.
        var nsfwName = new TextBlock
        {
            MaxWidth = 160,
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 11,
            MaxLines = 2,
            TextAlignment = TextAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nsfwName.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorTertiaryBrush"));
        nsfwName.Bind(TextBlock.TextProperty, new Binding("Local.DisplayName") { FallbackValue = "" });
        nsfwPanel.Children.Add(nsfwName);

        content.Children.Add(nsfwOverlay);

        // Chips
        var chips = new ContentControl
        {
            MaxHeight = 56,
            Margin = new Thickness(6, 6, 6, 0),
            VerticalAlignment = VerticalAlignment.Top,
            ClipToBounds = true,
            ContentTemplate = this.FindResource("ModelChipsTemplate") as IDataTemplate
        };
        Grid.SetRow(chips, 0);
        // An empty binding path passes the whole item as content, so the chips template receives
        // the item itself. MaxHeight and ClipToBounds cut off any chips that do not fit in 56px.
        chips.Bind(ContentControl.ContentProperty, new Binding());
        content.Children.Add(chips);

        // Name and file labels
        var infoPanel = new StackPanel { Spacing = 2 };
        Grid.SetRow(infoPanel, 1);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.Wrap
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Local.DisplayName") { FallbackValue = "" });
        infoPanel.Children.Add(nameText);

        var fileText = new TextBlock
        {
            FontSize = 12,
            MaxLines = 1,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        fileText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextFillColorSecondaryBrush"));
        // FileName is read directly from the item, not through Local like the other labels.
        fileText.Bind(TextBlock.TextProperty, new Binding("FileName") { FallbackValue = "" });
        infoPanel.Children.Add(fileText);

        content.Children.Add(infoPanel);

        // Selection highlight
        var selectionBorder = new Border
        {
            Margin = new Thickness(-1),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(7),
            IsHitTestVisible = false
        };
        // A margin of -1 and a radius of 7 place the outline just outside the card's 6px corners.
        // IsHitTestVisible is false so that taps pass through to the card underneath.
        selectionBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("AccentFillColorDefaultBrush"));
        // The outline shows when this card's item equals the dialog's SelectedModel. Selecting
        // another model hides it on every other card.
        selectionBorder.Bind(
            Visual.IsVisibleProperty,
            new MultiBinding
            {
                Converter = this.FindResource("ObjectEqualsConverter") as IMultiValueConverter,
                Bindings =
                {
                    new Binding(),
                    new Binding("DataContext.SelectedModel") { Source = this }
                }
            }
        );
        // The outline is a sibling of the card rather than its child, so the card's ClipToBounds
        // does not cut off its negative margin. Adding it after the card draws it on top.
        root.Children.Add(selectionBorder);

        return root;
    }

    /// <summary>
    /// Builds an Interaction behavior that runs a command when the named event fires on the card.
    /// The command is resolved from the nearest ItemsRepeater ancestor, because the card's own
    /// DataContext is the item and not the dialog view model. The item itself is passed as the
    /// parameter. The action is outside the visual tree, so its bindings go through the card.
    /// </summary>
    private static EventTriggerBehavior CreateCommandTrigger(string eventName, string commandPath, Control card)
    {
        var action = new InvokeCommandAction();
        // The third argument anchors the binding on the card. This lets the ancestor search walk
        // up from the card to the ItemsRepeater even though the action itself has no place in the
        // visual tree.
        action.Bind(
            InvokeCommandAction.CommandProperty,
            new Binding(commandPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(FAControls.ItemsRepeater)
                }
            },
            card
        );
        action.Bind(InvokeCommandAction.CommandParameterProperty, new Binding(), card);

        // EventName is matched against the events of the object the behavior is attached to, here
        // the card. The name must therefore match one of the card's events exactly.
        var trigger = new EventTriggerBehavior { EventName = eventName };
        trigger.Actions.Add(action);
        return trigger;
    }
}
