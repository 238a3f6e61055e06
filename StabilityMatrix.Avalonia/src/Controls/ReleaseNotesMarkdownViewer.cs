using Markdown.Avalonia;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Shows release notes written in Markdown.
/// </summary>
public class ReleaseNotesMarkdownViewer : MarkdownScrollViewer
{
    protected override Type StyleKeyOverride => typeof(MarkdownScrollViewer);
}
