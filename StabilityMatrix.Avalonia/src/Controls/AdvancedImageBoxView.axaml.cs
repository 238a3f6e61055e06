/*
 * User control whose static commands copy an ImageSource to the clipboard, either as a file or, on
 * Windows only, as bitmap data. Both commands return early on a null source. The file copy prefers
 * the source's local file and otherwise saves the loaded bitmap to a temp PNG before handing that
 * path to the clipboard.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Extensions;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Controls;

[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
public partial class AdvancedImageBoxView : UserControl
{
    /// <summary>
    /// Static, so one command instance is shared by every view of this control.
    /// </summary>
    public static AsyncRelayCommand<ImageSource?> FlyoutCopyCommand { get; } = new(FlyoutCopy);
    public static AsyncRelayCommand<ImageSource?> FlyoutCopyAsBitmapCommand { get; } =
        new(FlyoutCopyAsBitmap);

    public AdvancedImageBoxView()
    {
        InitializeComponent();
    }

    private static async Task FlyoutCopy(ImageSource? imageSource)
    {
        if (imageSource is null)
            return;

        // A local file is put on the clipboard as-is; otherwise the bitmap is written to a new
        // temp .png (no other file made) so it can be copied as a file.
        if (imageSource.LocalFile is { } imageFile)
        {
            await App.Clipboard.SetFileDataObjectAsync(imageFile);
        }
        else if (await imageSource.GetBitmapAsync() is { } bitmap)
        {
            // The Guid "N" format gives 32 hex digits without hyphens, so each call writes a
            // distinct file name.
            var tempFile = new FilePath(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png"));
            bitmap.Save(tempFile);
            await App.Clipboard.SetFileDataObjectAsync(tempFile);
        }
    }

    private static async Task FlyoutCopyAsBitmap(ImageSource? imageSource)
    {
        // On non-Windows platforms the command returns without touching the clipboard.
        if (imageSource is null || !Compat.IsWindows)
            return;

        if (await imageSource.GetBitmapAsync() is { } bitmap)
        {
            await WindowsClipboard.SetBitmapAsync(bitmap);
        }
    }
}
