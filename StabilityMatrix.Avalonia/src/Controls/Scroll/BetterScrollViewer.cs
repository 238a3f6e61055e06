using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls.Scroll;

/// <summary>
/// The program's ScrollViewer; the cards inside it read their view model's settings from its DataContext.
/// </summary>
public class BetterScrollViewer : ScrollViewer
{
    protected override Type StyleKeyOverride => typeof(ScrollViewer);
}
