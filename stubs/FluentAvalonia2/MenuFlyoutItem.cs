// Stand-in for FluentAvalonia 2's MenuFlyoutItem over FluentAvaloniaUI 3's FAMenuFlyoutItem.
namespace FluentAvalonia.UI.Controls;

public class MenuFlyoutItem : FAMenuFlyoutItem
{
    protected override Type StyleKeyOverride => typeof(FAMenuFlyoutItem);
}
