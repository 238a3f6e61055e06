// Stand-in for FluentAvalonia 2's CommandBar and its elements over FluentAvaloniaUI 3's FACommandBar family.
using Avalonia.Collections;
using Avalonia.Metadata;

namespace FluentAvalonia.UI.Controls;

public enum CommandBarDefaultLabelPosition
{
    Right = FACommandBarDefaultLabelPosition.Right,
}

public class CommandBar : FACommandBar
{
    protected override Type StyleKeyOverride => typeof(FACommandBar);

    [Content]
    public new IAvaloniaList<IFACommandBarElement> PrimaryCommands => base.PrimaryCommands;

    public new CommandBarDefaultLabelPosition DefaultLabelPosition
    {
        get => (CommandBarDefaultLabelPosition)base.DefaultLabelPosition;
        set => base.DefaultLabelPosition = (FACommandBarDefaultLabelPosition)value;
    }
}

public class CommandBarButton : FACommandBarButton
{
    protected override Type StyleKeyOverride => typeof(FACommandBarButton);
}

public class CommandBarToggleButton : FACommandBarToggleButton
{
    protected override Type StyleKeyOverride => typeof(FACommandBarToggleButton);
}

public class CommandBarSeparator : FACommandBarSeparator
{
    protected override Type StyleKeyOverride => typeof(FACommandBarSeparator);
}

public class CommandBarElementContainer : FACommandBarElementContainer
{
    protected override Type StyleKeyOverride => typeof(FACommandBarElementContainer);
}
