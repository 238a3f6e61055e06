// Stands in for AsyncImageLoader.Avalonia's loader and memory cache; also compiled into the Avalonia.Labs.Controls and Avalonia.Gif stand-ins.
using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace StubImaging;

// Holds the bitmap an image control shows: loads it off the UI thread, lays it out and draws it.
internal sealed class BitmapHost(Control owner)
{
    private static readonly HttpClient Http = new();
    private static readonly ConcurrentDictionary<string, Task<Bitmap?>> Cache = new();
    private int version;

    public Bitmap? Bitmap { get; private set; }

    // A file path, file:// or avares:// URI, or http(s) URL. Returns whether a bitmap was decoded.
    public async Task<bool> LoadAsync(string? source)
    {
        var current = ++version;
        Show(null);
        if (string.IsNullOrWhiteSpace(source))
            return false;
        var bitmap = await GetAsync(source);
        if (current != version)
            return false;
        Show(bitmap);
        return bitmap is not null;
    }

    public Size Measure(Size available, Stretch stretch, StretchDirection direction) =>
        Bitmap is null ? default : stretch.CalculateSize(available, Bitmap.Size, direction);

    public Size Arrange(Size final, Stretch stretch, StretchDirection direction) =>
        Bitmap is null ? final : stretch.CalculateSize(final, Bitmap.Size, direction);

    public void Render(DrawingContext context, Stretch stretch, StretchDirection direction, CornerRadius radius)
    {
        var viewport = new Rect(owner.Bounds.Size);
        if (Bitmap is null || viewport.Width <= 0 || viewport.Height <= 0)
            return;
        var scale = stretch.CalculateScaling(viewport.Size, Bitmap.Size, direction);
        var target = viewport.CenterRect(new Rect(Bitmap.Size * scale)).Intersect(viewport);
        var source = new Rect(Bitmap.Size).CenterRect(new Rect(target.Size / scale));
        using (context.PushClip(new RoundedRect(viewport, radius)))
            context.DrawImage(Bitmap, source, target);
    }

    private void Show(Bitmap? bitmap)
    {
        Bitmap = bitmap;
        owner.InvalidateMeasure();
        owner.InvalidateVisual();
    }

    // Decoded bitmaps stay cached by source; failures are tried again next time.
    private static Task<Bitmap?> GetAsync(string source)
    {
        if (Cache.TryGetValue(source, out var cached) && !(cached.IsCompleted && cached.Result is null))
            return cached;
        return Cache[source] = Task.Run(() => DecodeAsync(source));
    }

    private static async Task<Bitmap?> DecodeAsync(string source)
    {
        try
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out var uri) || uri.IsFile)
                return new Bitmap(uri?.LocalPath ?? source);
            if (uri.Scheme == "avares")
                return new Bitmap(AssetLoader.Open(uri));
            var bytes = await Http.GetByteArrayAsync(uri).ConfigureAwait(false);
            return new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
