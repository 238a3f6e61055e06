using Avalonia;

namespace StabilityMatrix.Avalonia;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    // Popups are drawn in the window: on X11 an empty popup (a teaching tip's light-dismiss one)
    // showed as a blank window of its own.
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().With(new X11PlatformOptions { OverlayPopups = true }).LogToTrace();
}
