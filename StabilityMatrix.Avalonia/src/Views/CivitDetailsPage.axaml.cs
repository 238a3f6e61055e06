/*
 * Builds in code the converter, commands and controls that the details page's templates use. Each
 * builder takes the XAML service provider. The version grid and the selected image use that
 * provider to resolve the static resources "DeleteModelVersionCommand" and
 * "ShowImageDialogCommand", so those resources must be reachable from where the template is
 * loaded. Every binding is a path relative to the DataContext that the created control later
 * receives.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using IconSource = FluentAvalonia.UI.Controls.FAIconSource;

namespace StabilityMatrix.Avalonia.Views
{
    /// <summary>
    /// CivitDetailsPage
    /// </summary>
    public partial class CivitDetailsPage : UserControlBase
    {
        private partial class TemplateBuilder
        {
            public static object BuildKiloFormatterStringConverter(IServiceProvider serviceProvider)
            {
                return new KiloFormatterStringConverter();
            }

            public static object BuildDeleteModelVersionCommand(IServiceProvider serviceProvider)
            {
                // The command resource has no action of its own. Its Command property is bound to
                // the view model's DeleteModelVersionCommand, resolved against the DataContext
                // where the resource sits.
                var command = new StandardUICommand();
                command.Bind(XamlUICommand.CommandProperty, new Binding("DeleteModelVersionCommand"));
                return command;
            }

            public static object BuildRefreshCommand(IServiceProvider serviceProvider)
            {
                var command = new StandardUICommand();
                command.Bind(XamlUICommand.CommandProperty, new Binding("RefreshCommand"));
                return command;
            }

            public static object BuildTagCard(IServiceProvider serviceProvider)
            {
                // Card used for each tag. Its horizontal padding is wider than its vertical
                // padding, so short tags still read as pills.
                var card = new Card { Padding = new Thickness(8, 2, 8, 2) };

                var textBlock = new TextBlock
                {
                    FontSize = 13,
                    FontWeight = FontWeight.Light
                };
                card.Content = textBlock;
                // An empty Binding targets the DataContext itself, so each tag item's own value
                // becomes the text.
                textBlock.Bind(TextBlock.TextProperty, new Binding());
                textBlock.TextAlignment = TextAlignment.Center;

                return card;
            }

            public static object BuildHorizontalItemsPanel(IServiceProvider serviceProvider)
            {
                var panel = new StackPanel();
                // These values use Template priority, so a local value set on the panel still
                // overrides them.
                panel.SetValue(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
                panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
                panel.SetValue(StackPanel.SpacingProperty, 0d, BindingPriority.Template);
                return panel;
            }

            public static object BuildVersionInfoGrid(IServiceProvider serviceProvider)
            {
                var grid = new Grid { HorizontalAlignment = HorizontalAlignment.Center };
                // There are three columns. Column 0 is sized to the early-access icon, column 1
                // (star) holds the centered file size, and column 2 is sized to the installed
                // check.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                };

                var flyout = new FAMenuFlyout();
                var deleteItem = new MenuFlyoutItem();
                flyout.Items.Add(deleteItem);
                // The command comes from the static resource built above. If the lookup yields
                // something that is not an ICommand, `as` gives null and the item runs nothing.
                deleteItem.Command =
                    new StaticResourceExtension("DeleteModelVersionCommand").ProvideValue(serviceProvider) as ICommand;
                // The delete command receives the ModelVersion of the row that was right-clicked.
                deleteItem.Bind(MenuFlyoutItem.CommandParameterProperty, new Binding("ModelVersion"));
                deleteItem.IconSource =
                    new IconSourceConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "Delete") as IconSource;
                // The delete entry is shown only when IsInstalled is true, so only downloaded
                // versions can be deleted.
                deleteItem.Bind(Visual.IsVisibleProperty, new Binding("IsInstalled"));
                deleteItem.Text = Languages.Resources.Action_Delete;
                grid.ContextFlyout = flyout;

                var earlyAccessIcon = new Icon();
                // No Grid.SetColumn call is made here, so the icon stays in column 0.
                grid.Children.Add(earlyAccessIcon);
                earlyAccessIcon.Margin = new Thickness(0, 2, 8, 0);
                earlyAccessIcon.HorizontalAlignment = HorizontalAlignment.Left;
                earlyAccessIcon.VerticalAlignment = VerticalAlignment.Center;
                // The coin icon shows while the version has an early access end date.
                earlyAccessIcon.Bind(
                    Visual.IsVisibleProperty,
                    new Binding("ModelVersion.EarlyAccessEndsAt") { Converter = ObjectConverters.IsNotNull }
                );
                ToolTip.SetTip(earlyAccessIcon, "Early Access");
                earlyAccessIcon.Value = "fa-solid fa-coins";

                var textBlock = new TextBlock();
                grid.Children.Add(textBlock);
                Grid.SetColumn(textBlock, 1);
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.FontWeight = FontWeight.Light;
                // The text is bound to ModelVersion.FileSize without a converter.
                textBlock.Bind(TextBlock.TextProperty, new Binding("ModelVersion.FileSize"));
                textBlock.TextAlignment = TextAlignment.Center;

                var installedIcon = new Icon();
                grid.Children.Add(installedIcon);
                Grid.SetColumn(installedIcon, 2);
                installedIcon.Margin = new Thickness(8, 2, 0, 0);
                installedIcon.HorizontalAlignment = HorizontalAlignment.Right;
                installedIcon.VerticalAlignment = VerticalAlignment.Center;
                // The check mark uses the same IsInstalled flag as the delete menu item, so the
                // two appear together.
                installedIcon.Bind(Visual.IsVisibleProperty, new Binding("IsInstalled"));
                installedIcon.Value = "fa-solid fa-check";

                return grid;
            }

            public static object BuildSelectedImage(IServiceProvider serviceProvider)
            {
                // The service provider is passed into the image's constructor as well as into the
                // bindings.
                var image = new BetterAdvancedImage(serviceProvider)
                {
                    CornerRadius = new CornerRadius(8, 8, 8, 8),
                    Cursor = new Cursor(StandardCursorType.Hand)
                };
                // Source follows SelectedImage.Url. When the selection changes, the image reloads.
                image.Bind(AsyncImageLoader.AdvancedImage.SourceProperty, new Binding("SelectedImage.Url"));
                // With UniformToFill and StretchDirection.Both, the picture is scaled up or down
                // to cover the area, and any overflow is cropped.
                image.Stretch = Stretch.UniformToFill;
                image.StretchDirection = StretchDirection.Both;

                // Adding a behavior to the collection returned here attaches it to the image.
                var behaviors = Interaction.GetBehaviors(image);
                // The trigger fires on the routed PointerPressed event, which matches the hand
                // cursor above. Its actions run in the order they were added.
                var trigger = new EventTriggerBehavior { EventName = "PointerPressed" };

                var action = new InvokeCommandAction();
                action.Command = new StaticResourceExtension("ShowImageDialogCommand").ProvideValue(serviceProvider) as ICommand;
                // The dialog command receives the SelectedImage object itself, not just its Url.
                action.Bind(InvokeCommandAction.CommandParameterProperty, new Binding("SelectedImage"));
                trigger.Actions.Add(action);

                behaviors.Add(trigger);

                return image;
            }
        }
    }
}
