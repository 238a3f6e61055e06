/*
 * Builds controls in code: a text block that shows its data context through a converter looked up
 * from resources, and a virtualizing stack panel for item lists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class HuggingFacePage : UserControlBase
{
    private static class TemplateFactories
    {
        public static Control BuildEnumDescriptionText(IResourceHost resourceHost)
        {
            var textBlock = new TextBlock();
            // A binding with no path binds the whole data context; if the lookup finds nothing
            // that is an IValueConverter, the converter is null and no conversion is applied.
            var binding = new Binding
            {
                Converter = resourceHost.FindResource("EnumDescriptionConverter") as IValueConverter
            };
            textBlock.Bind(TextBlock.TextProperty, binding);
            return textBlock;
        }

        public static Control BuildItemsPanel()
        {
            return new VirtualizingStackPanel();
        }
    }
}
