using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The program's combo box, styled as Avalonia's.
/// </summary>
public class BetterComboBox : ComboBox
{
    protected override Type StyleKeyOverride => typeof(ComboBox);
}
