using StabilityMatrix.Avalonia.Controls.VendorLabs.Cache;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The image caches the views share.
/// </summary>
public static class ImageLoaders
{
    /// <summary>
    /// Where cached images are kept: the data folder's Cache folder.
    /// </summary>
    public static string BaseFileCachePath =>
        App.Services.GetRequiredService<ISettingsManager>().LibraryDir.JoinDir("Cache");

    /// <summary>
    /// OpenModelDB's thumbnails and example images.
    /// </summary>
    public static ImageCache OpenModelDbImageCache { get; } = new(() => Path.Combine(BaseFileCachePath, "OpenModelDb"));
}
