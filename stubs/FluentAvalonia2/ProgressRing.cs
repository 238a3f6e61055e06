// Stand-in for FluentAvalonia 2's ProgressRing over FluentAvaloniaUI 3's FAProgressRing.
namespace FluentAvalonia.UI.Controls;

public class ProgressRing : FAProgressRing
{
    protected override Type StyleKeyOverride => typeof(FAProgressRing);
}
