using Avalonia.Media.Imaging;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// How an image source is shown.
/// </summary>
public enum ImageSourceTemplateType
{
    Default,
    Image,
    AnimatedImage,
    Video,
}

/// <summary>
/// An image shown by the inference cards: a local file.
/// </summary>
public class ImageSource(FilePath localFile)
{
    private static readonly string[] VideoExtensions = [".mp4", ".webm", ".mov", ".mkv", ".avi"];
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".webp", ".bmp"];

    private Task<Bitmap?>? bitmap;

    public FilePath? LocalFile { get; } = localFile;

    public Uri? LocalFileUri => LocalFile is null ? null : new Uri(LocalFile.FullPath);

    /// <summary>
    /// Shown over the image (e.g. which of several outputs it is).
    /// </summary>
    public string? Label { get; init; }

    /// <summary>
    /// Videos by extension and animated PNGs (as the video workflows save them) play as video;
    /// GIFs are animated images.
    /// </summary>
    public Task<ImageSourceTemplateType> TemplateKey => Task.Run(GetTemplateKey);

    public ImageSourceTemplateType GetTemplateKey()
    {
        var extension = Path.GetExtension(LocalFile?.FullPath ?? "").ToLowerInvariant();
        if (VideoExtensions.Contains(extension) || (extension == ".png" && IsAnimatedPng(LocalFile!.FullPath)))
            return ImageSourceTemplateType.Video;
        if (extension == ".gif")
            return ImageSourceTemplateType.AnimatedImage;
        return ImageExtensions.Contains(extension) ? ImageSourceTemplateType.Image : ImageSourceTemplateType.Default;
    }

    /// <summary>
    /// An animated PNG has an acTL chunk before its image data.
    /// </summary>
    private static bool IsAnimatedPng(string path)
    {
        if (!File.Exists(path))
            return false;
        using var stream = File.OpenRead(path);
        var head = new byte[Math.Min(stream.Length, 4096)];
        stream.ReadExactly(head);
        var text = System.Text.Encoding.ASCII.GetString(head);
        var actl = text.IndexOf("acTL", StringComparison.Ordinal);
        return actl >= 0 && (text.IndexOf("IDAT", StringComparison.Ordinal) is var idat && (idat < 0 || actl < idat));
    }

    public Task<Bitmap?> BitmapAsync => GetBitmapAsync();

    public Task<Bitmap?> GetBitmapAsync() =>
        bitmap ??= Task.Run(() => LocalFile is { } file && File.Exists(file.FullPath) ? new Bitmap(file.FullPath) : null);
}
