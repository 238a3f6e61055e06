/*
 * Watches for left presses on the attached control. When the pointer then moves at least the
 * horizontal or the vertical threshold away from the press, it starts a copy drag that carries
 * Context. The press event is held in a field between handlers: a press stores it, a release
 * clears it, and a move that starts a drag clears it before any await, so one press starts at most
 * one drag. The Files format turns Context into a storage file and gives up if none is found; any
 * other format sends its text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Xaml.Interactivity;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Starts a drag of <see cref="Context"/> once the pressed pointer has moved past the thresholds: with
/// <see cref="DataFormat"/> "Files" as the file at that path, else as text.
/// </summary>
public class BetterContextDragBehavior : Behavior<Control>
{
    public static readonly StyledProperty<object?> ContextProperty = AvaloniaProperty.Register<
        BetterContextDragBehavior,
        object?
    >(nameof(Context));

    public static readonly StyledProperty<string?> DataFormatProperty = AvaloniaProperty.Register<
        BetterContextDragBehavior,
        string?
    >(nameof(DataFormat));

    /// <summary>
    /// Defaults to 3 pixels. A drag starts as soon as either axis reaches its threshold.
    /// </summary>
    public static readonly StyledProperty<double> HorizontalDragThresholdProperty = AvaloniaProperty.Register<
        BetterContextDragBehavior,
        double
    >(nameof(HorizontalDragThreshold), 3);

    public static readonly StyledProperty<double> VerticalDragThresholdProperty = AvaloniaProperty.Register<
        BetterContextDragBehavior,
        double
    >(nameof(VerticalDragThreshold), 3);

    /// <summary>
    /// The press that may start a drag (the drag is started from it).
    /// </summary>
    private PointerPressedEventArgs? pressed;

    public object? Context
    {
        get => GetValue(ContextProperty);
        set => SetValue(ContextProperty, value);
    }

    public string? DataFormat
    {
        get => GetValue(DataFormatProperty);
        set => SetValue(DataFormatProperty, value);
    }

    public double HorizontalDragThreshold
    {
        get => GetValue(HorizontalDragThresholdProperty);
        set => SetValue(HorizontalDragThresholdProperty, value);
    }

    public double VerticalDragThreshold
    {
        get => GetValue(VerticalDragThresholdProperty);
        set => SetValue(VerticalDragThresholdProperty, value);
    }

    protected override void OnAttached()
    {
        // Tunnel, so the card's button (which handles the press) does not hide it.
        AssociatedObject.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        AssociatedObject.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel);
        AssociatedObject.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);
    }

    protected override void OnDetaching()
    {
        // Removes the same three handlers that OnAttached registered for the tunnel phase.
        AssociatedObject.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
        AssociatedObject.RemoveHandler(InputElement.PointerMovedEvent, OnPointerMoved);
        AssociatedObject.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left press is stored; a press with other buttons leaves any earlier stored press
        // as it is.
        if (e.GetCurrentPoint(AssociatedObject).Properties.IsLeftButtonPressed)
            pressed = e;
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e) => pressed = null;

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // No drag starts without a stored press or with a null Context.
        if (pressed is not { } start || Context is not { } context)
            return;
        var delta = e.GetPosition(AssociatedObject) - start.GetPosition(AssociatedObject);
        // A move under both thresholds does nothing. For example, with the defaults a move of (2,
        // 3) starts the drag, because Y reaches 3.
        if (Math.Abs(delta.X) < HorizontalDragThreshold && Math.Abs(delta.Y) < VerticalDragThreshold)
            return;
        // Cleared before the awaits below, so further moves during the async work cannot start a
        // second drag.
        pressed = null;

        var item = new DataTransferItem();
        // The comparison is exact and case-sensitive. In this branch, Context's ToString is used
        // as a file path.
        if (DataFormat == "Files")
        {
            var file = TopLevel.GetTopLevel(AssociatedObject)?.StorageProvider is { } storage
                ? await storage.TryGetFileFromPathAsync(context.ToString()!)
                : null;
            // With no storage provider or no file at that path, no drag starts. The press is
            // already cleared, so a new press is needed to try again.
            if (file is null)
                return;
            item.SetFile(file);
        }
        else
        {
            item.SetText(context.ToString()!);
        }
        var data = new DataTransfer();
        data.Add(item);
        // The stored press is passed as the triggering event, and Copy is the only effect offered.
        await DragDrop.DoDragDropAsync(start, data, DragDropEffects.Copy);
    }
}
