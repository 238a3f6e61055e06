/*
 * Keeps a set of text markers tied to an editor's document and paints them. Each marker can
 * recolor and restyle its text and can draw a background and a zigzag underline. The markers live
 * in a segment collection on the document. Line colorizing reads their foreground, style and
 * weight, while Draw paints their backgrounds and underlines in the selection layer. Remove and
 * RemoveAll go through Redraw, which repaints the affected range in each connected view and then
 * raises RedrawRequested.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

namespace StabilityMatrix.Avalonia.Controls.TextMarkers;

/// <summary>
/// As a colorizing transformer it changes how text runs look. As a background renderer it draws
/// behind the text. As a view connector it learns which views to repaint.
/// </summary>
public sealed class TextMarkerService : DocumentColorizingTransformer, IBackgroundRenderer, ITextViewConnect
{
    readonly TextSegmentCollection<TextMarker> _markers;
    readonly TextDocument _document;
    readonly List<TextView> _textViews;

    public TextMarkerService(TextEditor editor)
    {
        if (editor is null)
            throw new System.ArgumentNullException(nameof(editor));

        // The document is taken once, here. Markers stay bound to this document even if the editor
        // is later given another one.
        _document = editor.Document;
        _markers = new TextSegmentCollection<TextMarker>(_document);
        _textViews = new List<TextView>();
    }

    /// <summary>
    /// Returns null instead of throwing when the range falls outside the document. With a text
    /// length of 10, a marker at (10, 0) is accepted as an empty marker at the end, while (8, 3) is
    /// rejected because 11 &gt; 10.
    /// </summary>
    public TextMarker TryCreate(int startOffset, int length)
    {
        if (_markers is null)
            throw new System.InvalidOperationException("Cannot create a marker when not attached to a document");

        var textLength = _document.TextLength;
        if (startOffset < 0 || startOffset > textLength)
            return null;

        if (length < 0 || startOffset + length > textLength)
            return null;

        var marker = new TextMarker(this, startOffset, length);
        _markers.Add(marker);
        return marker;
    }

    public IEnumerable<TextMarker> GetMarkersAtOffset(int offset)
    {
        return _markers.FindSegmentsContaining(offset);
    }

    public IEnumerable<TextMarker> TextMarkers => _markers ?? Enumerable.Empty<TextMarker>();

    public void RemoveAll(System.Predicate<TextMarker> predicate)
    {
        if (predicate is null)
            throw new System.ArgumentNullException(nameof(predicate));

        // The collection is copied to an array first, because Remove changes the collection while
        // the loop walks it.
        foreach (var marker in _markers.ToArray())
        {
            if (predicate(marker))
            {
                Remove(marker);
            }
        }
    }

    public void Remove(TextMarker marker)
    {
        if (marker is null)
            throw new System.ArgumentNullException(nameof(marker));

        // Remove is a no-op for a marker that is not in the collection, so removing the same
        // marker twice repaints and notifies only once.
        if (_markers.Remove(marker))
        {
            Redraw(marker);
            marker.OnDeleted();
        }
    }

    internal void Redraw(ISegment segment)
    {
        // Each view that has connected through AddToTextView repaints the segment. The event then
        // fires once, whatever the number of views.
        foreach (var view in _textViews)
        {
            view.Redraw(segment);
        }

        RedrawRequested?.Invoke(this, System.EventArgs.Empty);
    }

    public event System.EventHandler RedrawRequested;

    protected override void ColorizeLine(DocumentLine line)
    {
        var lineStart = line.Offset;
        var lineEnd = lineStart + line.Length;

        // A marker can span several lines, so its range is clipped to this line. For a line at 100
        // with length 20 and a marker from 95 to 110, only 100 to 110 is changed.
        foreach (var marker in _markers.FindOverlappingSegments(lineStart, line.Length))
        {
            // One frozen brush is built per marker per line and shared by every text element in
            // the range.
            IBrush brush = null;
            if (marker.ForegroundColor != null)
            {
                brush = new SolidColorBrush(marker.ForegroundColor.Value).ToImmutable();
            }

            ChangeLinePart(
                System.Math.Max(marker.StartOffset, lineStart),
                System.Math.Min(marker.EndOffset, lineEnd),
                element =>
                {
                    if (brush is not null)
                    {
                        element.TextRunProperties.SetForegroundBrush(brush);
                    }

                    // The font family and stretch are kept. Style and weight are replaced only
                    // when the marker sets them.
                    var typeface = element.TextRunProperties.Typeface;
                    element.TextRunProperties.SetTypeface(
                        new Typeface(
                            typeface.FontFamily,
                            marker.FontStyle ?? typeface.Style,
                            marker.FontWeight ?? typeface.Weight,
                            typeface.Stretch
                        )
                    );
                }
            );
        }
    }

    public KnownLayer Layer => KnownLayer.Selection;

    public void Draw(TextView textView, DrawingContext drawingContext)
    {
        if (textView is null)
            throw new System.ArgumentNullException(nameof(textView));

        if (drawingContext is null)
            throw new System.ArgumentNullException(nameof(drawingContext));

        // There is nothing to draw until layout has produced valid visual lines, or when no line
        // is visible.
        if (!textView.VisualLinesValid)
            return;

        var visualLines = textView.VisualLines;
        if (visualLines.Count == 0)
            return;

        // Only markers that overlap the visible span are drawn. The span runs from the first
        // visible document line to the end of the last one.
        var viewStart = visualLines.First().FirstDocumentLine.Offset;
        var viewEnd = visualLines.Last().LastDocumentLine.EndOffset;

        foreach (var marker in _markers.FindOverlappingSegments(viewStart, viewEnd - viewStart))
        {
            if (marker.BackgroundColor != null)
            {
                var geometryBuilder = new BackgroundGeometryBuilder
                {
                    AlignToWholePixels = true,
                    CornerRadius = 3,
                };
                geometryBuilder.AddSegment(textView, marker);
                var geometry = geometryBuilder.CreateGeometry();
                if (geometry is not null)
                {
                    IImmutableBrush backgroundBrush = new SolidColorBrush(marker.BackgroundColor.Value).ToImmutable();
                    drawingContext.DrawGeometry(backgroundBrush, null, geometry);
                }
            }

            // Every marker gets an underline in MarkerColor, whether or not it has a background.
            // One polyline is drawn along the bottom of each rectangle the marker covers.
            var rects = BackgroundGeometryBuilder.GetRectsForSegment(textView, marker);
            foreach (var r in rects)
            {
                var startPoint = r.BottomLeft;
                var endPoint = r.BottomRight;

                IImmutableBrush brush = new SolidColorBrush(marker.MarkerColor).ToImmutable();
                var offset = 2.5;

                // There is one point per 2.5 units of width, plus one, and never fewer than 4. A
                // width of 10 gives 5 points. A width of 2 still gives 4 points, so the line runs
                // 7.5 units and past the rectangle.
                var count = System.Math.Max((int)((endPoint.X - startPoint.X) / offset) + 1, 4);

                var geometry = new PolylineGeometry(CreatePoints(startPoint, offset, count), false);

                var pen = new Pen(brush, 1);
                drawingContext.DrawGeometry(Brushes.Transparent, pen, geometry);
            }
        }
    }

    private static IEnumerable<global::Avalonia.Point> CreatePoints(global::Avalonia.Point start, double offset, int count)
    {
        for (var i = 0; i < count; i++)
            yield return new global::Avalonia.Point(start.X + i * offset, start.Y - (((i + 1) % 2 == 0) ? offset : 0));
    }

    void ITextViewConnect.AddToTextView(TextView textView)
    {
        // The null and duplicate checks keep each view listed at most once, so Redraw never
        // repaints a view twice.
        if (textView is not null && !_textViews.Contains(textView))
        {
            _textViews.Add(textView);
        }
    }

    void ITextViewConnect.RemoveFromTextView(TextView textView)
    {
        if (textView is not null)
        {
            _textViews.Remove(textView);
        }
    }
}
