using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A button drawn as a link, styled as Avalonia's hyperlink button.
/// </summary>
public class HyperlinkIconButton : HyperlinkButton
{
    protected override Type StyleKeyOverride => typeof(HyperlinkButton);
}
