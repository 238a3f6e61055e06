namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// What a text editor is used for (see TextEditorConfigs).
/// </summary>
public enum TextEditorPreset
{
    Console,
}
