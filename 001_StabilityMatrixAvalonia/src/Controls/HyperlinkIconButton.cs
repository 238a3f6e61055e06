using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A link button: a click opens its NavigateUri through the window's launcher. Looks like Avalonia's HyperlinkButton.
/// </summary>
public class HyperlinkIconButton : HyperlinkButton
{
    protected override Type StyleKeyOverride => typeof(HyperlinkButton);
}
