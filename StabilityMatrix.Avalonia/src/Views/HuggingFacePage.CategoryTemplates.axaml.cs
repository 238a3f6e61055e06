/*
 * Builds, in code, the data templates that the HuggingFace page uses to show enum values and model
 * categories. AddResources stores an enum-description converter in the page's resources, and the
 * enum template fetches it by key when each control is built, so AddResources has to run first.
 * The category template turns each category into an expander with a checkbox header and a wrapping
 * list of its items.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

namespace StabilityMatrix.Avalonia.Views;

public partial class HuggingFacePage : UserControlBase
{
    private void AddResources()
    {
        // CreateEnumDescriptionTemplate looks up this key at template build time.
        Resources["EnumDescriptionConverter"] = new EnumDescriptionConverter();
    }

    private IDataTemplate CreateEnumDescriptionTemplate()
    {
        return new FuncDataTemplate<object>(
            (_, _) =>
            {
                var textBlock = new TextBlock();
                // A Binding with no path binds to the whole DataContext, here the enum value
                // itself, which the converter turns into display text.
                textBlock.Bind(
                    TextBlock.TextProperty,
                    new Binding
                    {
                        Converter = (IValueConverter?)this.FindResource("EnumDescriptionConverter")
                    }
                );
                return textBlock;
            }
        );
    }

    private IDataTemplate CreateCategoryTemplate()
    {
        return new FuncDataTemplate<object>(
            (_, _) =>
            {
                // Starts expanded so each category's items show without a click.
                var expander = new Expander { Margin = new Thickness(0, 0, 0, 8), IsExpanded = true };

                var header = new StackPanel { Orientation = Orientation.Horizontal };
                var checkBox = new CheckBox();
                checkBox.Bind(ContentControl.ContentProperty, new Binding("Title"));
                // The checkbox text and checked state come from the category's Title and
                // IsChecked.
                checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsChecked"));
                header.Children.Add(checkBox);
                expander.Header = header;

                var repeater = new ItemsRepeater { Margin = new Thickness(8, 0, 8, 0) };
                repeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("Items"));
                repeater.Layout = new WrapLayout
                {
                    HorizontalSpacing = 8,
                    Orientation = Orientation.Horizontal,
                    VerticalSpacing = 8
                };
                // Each item's control comes from CreateItemContent, placed in rows that wrap with
                // 8-pixel gaps set by the layout above.
                repeater.ItemTemplate = new FuncDataTemplate<HuggingfaceItemViewModel>(
                    (_, _) => CreateItemContent()
                );
                expander.Content = repeater;

                return expander;
            }
        );
    }
}
