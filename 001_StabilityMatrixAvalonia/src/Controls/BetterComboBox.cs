using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The program's combo box; it looks like the theme's ComboBox.
/// </summary>
public class BetterComboBox : ComboBox
{
    protected override Type StyleKeyOverride => typeof(ComboBox);
}
