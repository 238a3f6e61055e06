using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A small "?" button beside a setting whose tooltip names the documentation page about it
/// (DocsPath); the program knows no documentation site to open.
/// </summary>
public class DocsHelpButton : Button
{
    private string? docsPath;

    public string? DocsPath
    {
        get => docsPath;
        set => ToolTip.SetTip(this, $"See the documentation: {docsPath = value}");
    }

    public DocsHelpButton() => Content = "?";

    protected override Type StyleKeyOverride => typeof(Button);
}
