// Stand-in for FluentAvalonia 2's ItemsRepeater and its layouts over FluentAvaloniaUI 3's FAItemsRepeater, FAStackLayout, FAUniformGridLayout.
namespace FluentAvalonia.UI.Controls;

public class ItemsRepeater : FAItemsRepeater
{
    protected override Type StyleKeyOverride => typeof(FAItemsRepeater);
}

public class StackLayout : FAStackLayout;

public enum UniformGridLayoutItemsJustification
{
    Center = FAUniformGridLayoutItemsJustification.Center,
    SpaceAround = FAUniformGridLayoutItemsJustification.SpaceAround,
}

public enum UniformGridLayoutItemsStretch
{
    None = FAUniformGridLayoutItemsStretch.None,
    Fill = FAUniformGridLayoutItemsStretch.Fill,
}

public class UniformGridLayout : FAUniformGridLayout
{
    public new UniformGridLayoutItemsJustification ItemsJustification
    {
        get => (UniformGridLayoutItemsJustification)base.ItemsJustification;
        set => base.ItemsJustification = (FAUniformGridLayoutItemsJustification)value;
    }

    public new UniformGridLayoutItemsStretch ItemsStretch
    {
        get => (UniformGridLayoutItemsStretch)base.ItemsStretch;
        set => base.ItemsStretch = (FAUniformGridLayoutItemsStretch)value;
    }
}
