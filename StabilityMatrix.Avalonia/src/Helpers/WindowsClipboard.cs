using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;

namespace StabilityMatrix.Avalonia.Helpers;

/// <summary>
/// Copies a bitmap as a picture, as Windows programs paste it.
/// </summary>
public static class WindowsClipboard
{
    public static Task SetBitmapAsync(Bitmap bitmap) => App.Clipboard.SetBitmapAsync(bitmap);
}
