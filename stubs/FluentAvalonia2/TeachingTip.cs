// Stand-in for FluentAvalonia 2's TeachingTip over FluentAvaloniaUI 3's FATeachingTip.
namespace FluentAvalonia.UI.Controls;

public enum TeachingTipPlacementMode
{
    Top = FATeachingTipPlacementMode.Top,
    BottomRight = FATeachingTipPlacementMode.BottomRight,
    BottomLeft = FATeachingTipPlacementMode.BottomLeft,
    RightTop = FATeachingTipPlacementMode.RightTop,
}

public class TeachingTip : FATeachingTip
{
    protected override Type StyleKeyOverride => typeof(FATeachingTip);

    public new TeachingTipPlacementMode PreferredPlacement
    {
        get => (TeachingTipPlacementMode)base.PreferredPlacement;
        set => base.PreferredPlacement = (FATeachingTipPlacementMode)value;
    }
}
