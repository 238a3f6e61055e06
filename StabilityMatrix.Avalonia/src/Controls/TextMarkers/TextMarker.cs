using Avalonia.Media;
using AvaloniaEdit.Document;

namespace StabilityMatrix.Avalonia.Controls.TextMarkers;

/// <summary>
/// A marked range of the editor's text: drawn in its colours and underlined with a zigzag in
/// <see cref="MarkerColor"/>.
/// </summary>
public sealed class TextMarker : TextSegment
{
    private readonly TextMarkerService service;

    public TextMarker(TextMarkerService service, int startOffset, int length)
    {
        this.service = service;
        StartOffset = startOffset;
        Length = length;
    }

    public Color? ForegroundColor { get; set; }

    public Color? BackgroundColor { get; set; }

    public FontStyle? FontStyle { get; set; }

    public FontWeight? FontWeight { get; set; }

    public Color MarkerColor { get; set; } = Colors.Red;

    /// <summary>
    /// What the marker reports (shown as the editor's tip).
    /// </summary>
    public string? ToolTip { get; set; }

    public bool IsDeleted { get; private set; }

    internal void OnDeleted() => IsDeleted = true;

    public void Redraw() => service.Redraw(this);
}
