using Markdown.Avalonia;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Shows its Markdown rendered, in a scroll viewer.
/// </summary>
public class BetterMarkdownScrollViewer : MarkdownScrollViewer
{
    protected override Type StyleKeyOverride => typeof(MarkdownScrollViewer);
}
