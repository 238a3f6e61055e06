/*
 * Builds two item templates in code for the CivArchive details page: clickable gallery image tiles
 * and monospace description text boxes. Each method creates its controls between BeginInit and
 * EndInit calls and looks up resources through the passed service provider. The returned controls
 * take their data from the DataContext that the hosting items control assigns.
 */
using System;
using AsyncImageLoader;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : UserControlBase
{
    private partial class ItemTemplateBuilder
    {
        /// <summary>
        /// Builds one gallery tile; its DataContext is a gallery item that exposes Path. The item
        /// itself is passed to the command, so the handler receives the whole item.
        /// </summary>
        public static object BuildGalleryImage(IServiceProvider serviceProvider)
        {
            var image = new BetterAdvancedImage(serviceProvider);
            image.BeginInit();
            image.Classes.Add("GalleryImage");
            image.CornerRadius = new CornerRadius(8);
            image.Cursor = new Cursor(StandardCursorType.Hand);
            // The image source follows the Path property of the tile's item, so each tile reloads
            // when its item changes.
            image.Bind(AdvancedImage.SourceProperty, new Binding("Path"));
            image.Stretch = Stretch.UniformToFill;
            image.StretchDirection = StretchDirection.Both;

            var behaviors = Interaction.GetBehaviors(image);
            var trigger = new EventTriggerBehavior();
            // The trigger is finished with EndInit before it is added to the image's behaviors, so
            // it is fully set up once attached.
            trigger.BeginInit();
            trigger.EventName = "PointerPressed";

            var action = new InvokeCommandAction();
            // The command is looked up once, as a static resource, when the tile is built, so a
            // later change to that resource does not reach existing tiles.
            action.SetValue(
                InvokeCommandAction.CommandProperty,
                new StaticResourceExtension("ShowImageDialogCommand").ProvideValue(serviceProvider)
            );
            action.Bind(InvokeCommandAction.CommandParameterProperty, new Binding());
            trigger.Actions.Add(action);

            trigger.EndInit();
            behaviors.Add(trigger);

            image.EndInit();
            return image;
        }

        public static object BuildDescriptionEntry(IServiceProvider serviceProvider)
        {
            var border = new Border();
            border.BeginInit();
            border.Bind(
                Layoutable.MaxWidthProperty,
                new Binding("Bounds.Width")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsRepeater)
                    }
                }
            );
            border.Padding = new Thickness(8, 4);
            // A dynamic resource is used so the background updates when the theme brush changes.
            border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ControlFillColorDefaultBrush"));
            border.CornerRadius = new CornerRadius(4);

            var textBlock = new TextBlock();
            textBlock.BeginInit();
            border.Child = textBlock;
            // The comma-separated names form a fallback list, and the first installed family is
            // used.
            textBlock.FontFamily = new FontFamily(
                "Cascadia Code,Consolas,Menlo,Monospace,DejaVu Sans Mono,monospace"
            );
            textBlock.FontSize = 13;
            // This empty binding shows the entry's item itself as the text.
            textBlock.Bind(TextBlock.TextProperty, new Binding());
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.EndInit();

            border.EndInit();
            return border;
        }
    }
}
