/*
 * Draws one image centred in the control and clipped to its rounded corners. The scale is the size
 * mode's base scale multiplied by a zoom factor that the mouse wheel changes. Changing Image,
 * SizeMode or CornerRadius redraws the control, but the zoom is only a field, so the wheel handler
 * asks for the redraw itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// An image fitted to the control (SizeMode Fit) or at its own size (Normal); the mouse wheel zooms
/// it in and out.
/// </summary>
public class AdvancedImageBox : Control
{
    public enum SizeModes
    {
        Normal,
        Fit,
    }

    public static readonly StyledProperty<IImage?> ImageProperty = AvaloniaProperty.Register<AdvancedImageBox, IImage?>(nameof(Image));

    public static readonly StyledProperty<SizeModes> SizeModeProperty = AvaloniaProperty.Register<AdvancedImageBox, SizeModes>(nameof(SizeMode));

    public static readonly StyledProperty<CornerRadius> CornerRadiusProperty = Border.CornerRadiusProperty.AddOwner<AdvancedImageBox>();

    /// <summary>
    /// The wheel zoom factor, kept between 0.1 and 20. It starts at 1 and is not reset when the
    /// image changes.
    /// </summary>
    private double zoom = 1;

    static AdvancedImageBox() => AffectsRender<AdvancedImageBox>(ImageProperty, SizeModeProperty, CornerRadiusProperty);

    public IImage? Image
    {
        get => GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public SizeModes SizeMode
    {
        get => GetValue(SizeModeProperty);
        set => SetValue(SizeModeProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        // One notch up multiplies by 1.25 and one notch down by 0.8, which undoes it (1.25 × 0.8 =
        // 1). A delta of zero counts as down. For example, 20 × 1.25 = 25 is clamped back to 20.
        zoom = Math.Clamp(zoom * (e.Delta.Y > 0 ? 1.25 : 0.8), 0.1, 20);
        InvalidateVisual();
    }

    public override void Render(DrawingContext context)
    {
        var bounds = new Rect(Bounds.Size);
        using var clip = context.PushClip(new RoundedRect(bounds, CornerRadius));
        // The transparent fill lets the whole area take pointer input, so the wheel works over
        // empty space too.
        context.FillRectangle(Brushes.Transparent, bounds);
        // With no image, or one of zero width or height, nothing more is drawn, which also keeps
        // the Fit division below from dividing by zero.
        if (Image is not { Size: { Width: > 0, Height: > 0 } size })
            return;
        // For example, a 1000×500 image in a 400×400 control fits at min(0.4, 0.8) = 0.4. At zoom
        // 1.25 it is shown at 500×250, placed at (-50, 75), and the clip cuts off the overflow.
        var scale = (SizeMode == SizeModes.Fit ? Math.Min(bounds.Width / size.Width, bounds.Height / size.Height) : 1) * zoom;
        var shown = new Size(size.Width * scale, size.Height * scale);
        context.DrawImage(Image, new Rect(size), new Rect(new Point((bounds.Width - shown.Width) / 2, (bounds.Height - shown.Height) / 2), shown));
    }
}
