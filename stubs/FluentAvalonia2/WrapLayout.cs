// Stand-in for the repeater's WrapLayout (Avalonia 11's ItemsRepeater package), beside the ItemsRepeater of this stand-in: FlowLayout under its spacing names.
namespace FluentAvalonia.UI.Controls;

public class WrapLayout : FlowLayout
{
    public double HorizontalSpacing
    {
        get => MinColumnSpacing;
        set => MinColumnSpacing = value;
    }

    public double VerticalSpacing
    {
        get => MinRowSpacing;
        set => MinRowSpacing = value;
    }
}
