// Stand-in for FluentAvalonia 2's FlowLayout over FluentAvaloniaUI 3's FANonVirtualizingLayout (FA3's virtualizing FAFlowLayout realizes one item outside a ScrollViewer).
using Avalonia;
using Avalonia.Layout;

namespace FluentAvalonia.UI.Controls;

public enum FlowLayoutLineAlignment
{
    Start,
}

public class FlowLayout : FANonVirtualizingLayout
{
    public Orientation Orientation { get; set; } = Orientation.Horizontal;

    public double MinColumnSpacing { get; set; }

    public double MinRowSpacing { get; set; }

    public FlowLayoutLineAlignment LineAlignment { get; set; }

    protected override void InitializeForContextCore(FALayoutContext context) { }

    protected override void UninitializeForContextCore(FALayoutContext context) { }

    protected override Size MeasureOverride(FANonVirtualizingLayoutContext context, Size availableSize) =>
        Flow(context, availableSize, false);

    protected override Size ArrangeOverride(FANonVirtualizingLayoutContext context, Size finalSize) =>
        Flow(context, finalSize, true);

    // Lays children along U (the orientation) and wraps onto a new line along V when U runs out.
    private Size Flow(FANonVirtualizingLayoutContext context, Size size, bool arrange)
    {
        var horizontal = Orientation == Orientation.Horizontal;
        var limit = horizontal ? size.Width : size.Height;
        var gapU = horizontal ? MinColumnSpacing : MinRowSpacing;
        var gapV = horizontal ? MinRowSpacing : MinColumnSpacing;
        double u = 0, v = 0, line = 0, extent = 0;
        foreach (var child in context.Children)
        {
            if (!arrange)
                child.Measure(horizontal ? size.WithHeight(double.PositiveInfinity) : size.WithWidth(double.PositiveInfinity));
            var du = horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
            var dv = horizontal ? child.DesiredSize.Height : child.DesiredSize.Width;
            if (u > 0 && u + du > limit)
            {
                v += line + gapV;
                u = line = 0;
            }
            if (arrange)
                child.Arrange(horizontal ? new Rect(u, v, du, dv) : new Rect(v, u, dv, du));
            extent = Math.Max(extent, u + du);
            u += du + gapU;
            line = Math.Max(line, dv);
        }
        return horizontal ? new Size(extent, v + line) : new Size(v + line, extent);
    }
}
