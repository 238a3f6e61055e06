using AvaloniaEdit;
using StabilityMatrix.Avalonia.Models;

namespace StabilityMatrix.Avalonia.Helpers;

public static class TextEditorConfigs
{
    /// <summary>
    /// Sets an editor's options for its use: the console opens the links a package prints with a plain click.
    /// </summary>
    public static void Configure(TextEditor editor, TextEditorPreset preset)
    {
        if (preset == TextEditorPreset.Console)
        {
            editor.Options.RequireControlModifierForHyperlinkClick = false;
            editor.Options.AllowScrollBelowDocument = false;
        }
    }
}
