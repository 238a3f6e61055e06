using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using StabilityMatrix.Avalonia.ViewModels.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Shows a <see cref="PaintCanvasViewModel"/>'s image with what is painted over it, fitted to the
/// control; dragging with the pointer paints a stroke.
/// </summary>
public class PaintCanvas : Control
{
    private PaintCanvasViewModel? viewModel;
    private (Bitmap? Bitmap, string? Path) image;
    private (Bitmap? Bitmap, string? Path) layer;

    public PaintCanvas()
    {
        ClipToBounds = true;
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (viewModel is not null)
            viewModel.RefreshRequested -= OnRefreshRequested;
        viewModel = DataContext as PaintCanvasViewModel;
        if (viewModel is not null)
            viewModel.RefreshRequested += OnRefreshRequested;
        OnRefreshRequested(null, EventArgs.Empty);
    }

    private void OnRefreshRequested(object? sender, EventArgs e)
    {
        image = Load(image, viewModel?.SourceImagePath);
        layer = Load(layer, viewModel?.LayerImagePath);
        InvalidateVisual();
    }

    private static (Bitmap?, string?) Load((Bitmap? Bitmap, string? Path) current, string? path) =>
        current.Path == path ? current : (File.Exists(path) ? new Bitmap(path) : null, path);

    /// <summary>
    /// Where the image (in its pixels) lies in the control.
    /// </summary>
    private (double Scale, Point Offset) Fit()
    {
        var size = viewModel?.CanvasSize ?? new PixelSize(512, 512);
        var scale = Math.Min(Bounds.Width / size.Width, Bounds.Height / size.Height);
        return (scale, new Point((Bounds.Width - size.Width * scale) / 2, (Bounds.Height - size.Height * scale) / 2));
    }

    private Point ToImage(PointerEventArgs e)
    {
        var (scale, offset) = Fit();
        return (e.GetPosition(this) - offset) / scale;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        viewModel?.BeginStroke(ToImage(e));
        e.Pointer.Capture(this);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            viewModel?.ContinueStroke(ToImage(e));
    }

    protected override Size MeasureOverride(Size availableSize) =>
        new(double.IsInfinity(availableSize.Width) ? 512 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 512 : availableSize.Height);

    public override void Render(DrawingContext context)
    {
        context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));
        if (viewModel is null)
            return;
        var (scale, offset) = Fit();
        var size = viewModel.CanvasSize;
        var area = new Rect(offset, new Size(size.Width * scale, size.Height * scale));
        if (image.Bitmap is not null)
            context.DrawImage(image.Bitmap, area);
        else
            context.FillRectangle(Brushes.Black, area);
        if (layer.Bitmap is not null)
            using (context.PushOpacity(0.6))
                context.DrawImage(layer.Bitmap, area);
        using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(offset.X, offset.Y)))
        {
            foreach (var stroke in viewModel.Strokes)
            {
                var pen = new Pen(new SolidColorBrush(stroke.Color, 0.7), stroke.Thickness, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
                var geometry = new PolylineGeometry(stroke.Points.Count == 1 ? [stroke.Points[0], stroke.Points[0]] : stroke.Points, false);
                context.DrawGeometry(null, pen, geometry);
            }
        }
    }
}
