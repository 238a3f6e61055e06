/*
 * Builds in code the controls that the model picker dialog's filter and sort options display, with
 * every binding path resolved against each control's data context at runtime. One method makes a
 * toggle button holding a colour dot, a name and a dimmed description. Another returns a bare
 * items presenter. A third shows its bound value through a converter looked up from resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

[ManagedService]
public partial class ModelPickerDialog : UserControlBase
{
    public ModelPickerDialog()
    {
        InitializeComponent();
    }

    private Control BuildFilterToggleButton()
    {
        var toggleButton = new ToggleButton();
        // The item in the data context must expose IsSelected, ColorBrush, Name and Description
        // for these bindings to resolve.
        toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6d };
        toggleButton.Content = panel;

        var indicator = new Ellipse
        {
            Width = 8d,
            Height = 8d,
            VerticalAlignment = VerticalAlignment.Center
        };
        indicator.Bind(Shape.FillProperty, new Binding("ColorBrush"));
        panel.Children.Add(indicator);

        var nameText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        panel.Children.Add(nameText);

        // An opacity of 0.7 dims the description relative to the name beside it.
        var detailText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Opacity = 0.7 };
        detailText.Bind(TextBlock.TextProperty, new Binding("Description"));
        panel.Children.Add(detailText);

        return toggleButton;
    }

    private Control BuildSortOptionsPresenter()
    {
        return new ItemsPresenter();
    }

    private Control BuildSortOptionText()
    {
        var textBlock = new TextBlock();
        // A binding with no path targets the data context itself. If the resource lookup fails or
        // the resource is not an IValueConverter, the converter is null and the value shows
        // without conversion.
        textBlock.Bind(
            TextBlock.TextProperty,
            new Binding { Converter = this.FindResource("EnumStringConverter") as IValueConverter }
        );
        return textBlock;
    }
}
