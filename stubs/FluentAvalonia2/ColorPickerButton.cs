// Stand-in for FluentAvalonia 2's ColorPickerButton; FluentAvaloniaUI 3 has none, so it stands over Avalonia's ColorPicker.
using Avalonia.Controls;
using Avalonia.Media;

namespace FluentAvalonia.UI.Controls;

public class ColorPickerButton : ColorPicker
{
    protected override Type StyleKeyOverride => typeof(ColorPicker);

    public IEnumerable<Color>? CustomPaletteColors
    {
        get => PaletteColors;
        set => PaletteColors = value;
    }

    public bool UseColorPalette
    {
        get => IsColorPaletteVisible;
        set => IsColorPaletteVisible = value;
    }
}
