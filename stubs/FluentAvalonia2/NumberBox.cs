// Stand-in for FluentAvalonia 2's NumberBox over FluentAvaloniaUI 3's FANumberBox.
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;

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
        if (e.NameScope.Find<Popup>("UpDownPopup") is not { } popup)
            return;
        popup.OverlayDismissEventPassThrough = true;
        // Opened as a flyout opens (the box focused before the flyout was placed), it was placed at the
        // window's top-left: it is placed again, at the box, once the layout has run.
        var placedAgain = false;
        popup.Opened += (_, _) =>
        {
            if (placedAgain)
            {
                placedAgain = false;
                return;
            }
            Dispatcher.UIThread.Post(
                () =>
                {
                    if (!popup.IsOpen)
                        return;
                    placedAgain = true;
                    popup.IsOpen = false;
                    popup.IsOpen = true;
                },
                DispatcherPriority.Loaded
            );
        };
    }
}
