/*
 * Builds in code the template content for one model entry: a compact button that runs the
 * page-level OpenInARCallCommand with the entry as its parameter, showing a download icon, a label
 * and an optional secondary text, all bound to the entry.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using StabilityMatrix.Avalonia.Controls;
using Projektanker.Icons.Avalonia;
using System;
#nullable enable
namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveDetailsPage : global::StabilityMatrix.Avalonia.Controls.UserControlBase
{
    private partial class ItemTemplateBuilder
    {
        public static object BuildModelCallButton(global::System.IServiceProvider serviceProvider)
        {
            var button = new Button
            {
                MaxWidth = 240,
                Padding = new Thickness(8, 3, 8, 3),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                FontSize = 12
            };
            // The command is taken from the DataContext of the element named Root, not from the
            // entry, so the binding uses ElementName.
            button.Bind(
                Button.CommandProperty,
                new Binding("DataContext.OpenInARCallCommand") { ElementName = "Root" }
            );
            // An empty Binding yields the button's own DataContext, the template entry, so the
            // command receives the entry that was clicked.
            button.Bind(Button.CommandParameterProperty, new Binding());
            button.Bind(ToolTip.TipProperty, new Binding("ModelCallTooltip"));

            var stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            button.Content = stackPanel;

            var icon = new Icon
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 10,
                Value = "fa-solid fa-download"
            };
            stackPanel.Children.Add(icon);

            var labelText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            stackPanel.Children.Add(labelText);
            labelText.Bind(TextBlock.TextProperty, new Binding("OpenInARCallTooltip"));

            var callText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 11 };
            stackPanel.Children.Add(callText);
            // A resource observable lets the brush follow theme resource changes instead of being
            // read once.
            callText.Bind(
                TextBlock.ForegroundProperty,
                callText.GetResourceObservable("TextFillColorTertiaryBrush")
            );
            // Hides the secondary text when ModelCallText is null or empty.
            callText.Bind(
                Visual.IsVisibleProperty,
                new Binding("ModelCallText") { Converter = StringConverters.IsNotNullOrEmpty }
            );
            callText.Bind(TextBlock.TextProperty, new Binding("ModelCallText"));
            callText.TextTrimming = TextTrimming.CharacterEllipsis;

            return button;
        }
    }
}
