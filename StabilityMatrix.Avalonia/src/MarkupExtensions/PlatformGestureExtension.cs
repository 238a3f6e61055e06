using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace StabilityMatrix.Avalonia.MarkupExtensions;

/// <summary>
/// A key gesture such as "Ctrl+C", with Cmd in place of Ctrl on macOS.
/// </summary>
public class PlatformGestureExtension(string gesture) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        KeyGesture.Parse(OperatingSystem.IsMacOS() ? gesture.Replace("Ctrl", "Cmd") : gesture);
}
