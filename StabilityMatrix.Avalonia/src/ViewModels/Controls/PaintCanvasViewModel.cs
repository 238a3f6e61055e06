using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Controls;

/// <summary>
/// A brush stroke, its points in the image's pixels.
/// </summary>
public record PaintStroke(List<Point> Points, Color Color, double Thickness);

/// <summary>
/// What is painted over an image: the strokes, and a layer loaded from a file. Saved as a mask
/// (white where painted, on black) or drawn into the image.
/// </summary>
[View(typeof(PaintCanvas))]
public partial class PaintCanvasViewModel : ViewModelBase
{
    [ObservableProperty]
    private string? sourceImagePath;

    [ObservableProperty]
    private string? layerImagePath;

    [ObservableProperty]
    private Color paintBrushColor = Colors.White;

    [ObservableProperty]
    private double paintBrushSize = 24;

    public List<PaintStroke> Strokes { get; } = [];

    /// <summary>
    /// The image's size in pixels (512×512 without an image).
    /// </summary>
    public PixelSize CanvasSize { get; private set; } = new(512, 512);

    public bool HasContent => Strokes.Count > 0 || LayerImagePath is not null;

    /// <summary>
    /// Raised when what is painted changed, so the canvas draws again.
    /// </summary>
    public event EventHandler? RefreshRequested;

    partial void OnSourceImagePathChanged(string? value)
    {
        using var codec = value is null ? null : SKCodec.Create(value);
        CanvasSize = codec is null ? new PixelSize(512, 512) : new PixelSize(codec.Info.Width, codec.Info.Height);
        Refresh();
    }

    partial void OnLayerImagePathChanged(string? value) => Refresh();

    public void Refresh()
    {
        OnPropertyChanged(nameof(HasContent));
        RefreshRequested?.Invoke(this, EventArgs.Empty);
    }

    public void BeginStroke(Point point)
    {
        Strokes.Add(new PaintStroke([point], PaintBrushColor, PaintBrushSize));
        Refresh();
    }

    public void ContinueStroke(Point point)
    {
        if (Strokes.Count == 0)
            return;
        Strokes[^1].Points.Add(point);
        Refresh();
    }

    public void Clear()
    {
        Strokes.Clear();
        LayerImagePath = null;
        Refresh();
    }

    /// <summary>
    /// Writes a PNG of the image's size: with the image, it and the strokes in their colours;
    /// as a mask, the layer and the strokes in white on black.
    /// </summary>
    public void Save(string path, bool asMask)
    {
        using var surface = SKSurface.Create(new SKImageInfo(CanvasSize.Width, CanvasSize.Height));
        var canvas = surface.Canvas;
        canvas.Clear(asMask ? SKColors.Black : SKColors.Transparent);
        foreach (var file in new[] { asMask ? null : SourceImagePath, LayerImagePath })
        {
            using var bitmap = file is null ? null : SKBitmap.Decode(file);
            if (bitmap is not null)
                canvas.DrawBitmap(bitmap, new SKRect(0, 0, CanvasSize.Width, CanvasSize.Height));
        }
        foreach (var stroke in Strokes)
        {
            using var paint = new SKPaint
            {
                Color = asMask ? SKColors.White : new SKColor(stroke.Color.R, stroke.Color.G, stroke.Color.B, stroke.Color.A),
                StrokeWidth = (float)stroke.Thickness,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
            };
            using var line = new SKPath();
            line.MoveTo((float)stroke.Points[0].X, (float)stroke.Points[0].Y);
            foreach (var point in stroke.Points)
                line.LineTo((float)point.X, (float)point.Y);
            canvas.DrawPath(line, paint);
        }
        using var data = surface.Snapshot().Encode(SKEncodedImageFormat.Png, 100);
        using var output = File.Create(path);
        data.SaveTo(output);
    }
}
