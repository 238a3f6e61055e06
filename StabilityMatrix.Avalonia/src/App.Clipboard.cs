using Avalonia.Input.Platform;

namespace StabilityMatrix.Avalonia;

public partial class App
{
    /// <summary>
    /// The main window's clipboard.
    /// </summary>
    public static IClipboard Clipboard =>
        MainWindow?.Clipboard ?? throw new InvalidOperationException("The main window has no clipboard");
}
