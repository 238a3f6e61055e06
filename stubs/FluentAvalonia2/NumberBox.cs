// Stand-in for FluentAvalonia 2's NumberBox over FluentAvaloniaUI 3's FANumberBox.
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace FluentAvalonia.UI.Controls;

public class NumberBox : FANumberBox
{
    protected override Type StyleKeyOverride => typeof(FANumberBox);

    /// <summary>
    /// The compact spin buttons' popup closes on a click elsewhere and lets that click through, so it
    /// lands (and focuses) where it was aimed.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Popup>("UpDownPopup") is { } popup)
            popup.OverlayDismissEventPassThrough = true;
    }
}
