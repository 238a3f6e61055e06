// Stand-in for FluentAvalonia 2's InfoBar and InfoBadge over FluentAvaloniaUI 3's FAInfoBar/FAInfoBadge.
namespace FluentAvalonia.UI.Controls;

public class InfoBar : FAInfoBar
{
    protected override Type StyleKeyOverride => typeof(FAInfoBar);
}

public class InfoBadge : FAInfoBadge
{
    protected override Type StyleKeyOverride => typeof(FAInfoBadge);
}
