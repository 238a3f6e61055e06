/*
 * Decodes local images and, when a positive width is asked for, returns a thumbnail at most that
 * wide. Thumbnails are kept as WebP files in a folder and reused on later calls. The file name is
 * a hash of the source's path, size, write time and width, so an edited source maps to a new
 * entry. On a miss, the full image is decoded and resized, and the result is written through a
 * temporary file and then moved into place. The first thumbnail request starts one background
 * prune for each instance. Write times that are refreshed on reads decide which entries count as
 * unused.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO.Hashing;
using AsyncAwaitBestPractices;
using SkiaSharp;

namespace StabilityMatrix.Avalonia.Controls.VendorLabs.Cache;

/// <summary>
/// On-disk cache of resized thumbnails for local images.
/// </summary>
[Localizable(false)]
internal sealed class LocalThumbnailCache(string folder)
{
    public static LocalThumbnailCache Default { get; } =
        new(Path.Combine(ImageLoaders.BaseFileCachePath, "Thumbnails"));

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Quality on Skia's 0–100 scale for the WebP encoder.
    /// </summary>
    private const int WebpQuality = 85;

    private static readonly TimeSpan UnusedLifetime = TimeSpan.FromDays(30);
    /// <summary>
    /// Reading refreshes a thumbnail's write time at most once per this interval, which limits disk
    /// writes while still keeping entries that are in use away from pruning.
    /// </summary>
    private static readonly TimeSpan TouchInterval = TimeSpan.FromDays(1);
    /// <summary>
    /// Set to 1 by the first StartPruneOnce call through Interlocked.Exchange.
    /// </summary>
    private int pruneStarted;

    public SKBitmap? Decode(string path, int width)
    {
        // A width of zero or less skips the cache and the existence check and decodes the full
        // image.
        if (width <= 0)
        {
            return DecodeFile(path);
        }

        var source = new FileInfo(path);
        if (!source.Exists)
        {
            throw new FileNotFoundException(null, path);
        }

        StartPruneOnce();

        var thumbnailPath = GetThumbnailPath(source, width);
        if (TryDecodeThumbnail(thumbnailPath) is { } cached)
        {
            return cached;
        }

        var original = DecodeFile(path);

        // An image no wider than the requested width is returned at full size and never cached, so
        // each such call decodes it again.
        if (original is null || original.Width <= width)
        {
            return original;
        }

        // Height keeps the aspect ratio and is at least 1. A 4000×3000 image at width 512 gives
        // 384. A 10000×10 image at width 100 rounds 0.1 to 0, which becomes 1.
        var height = Math.Max(1, (int)Math.Round(original.Height * (width / (double)original.Width)));

        var resized = original.Resize(
            new SKImageInfo(width, height, original.ColorType, original.AlphaType),
            new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
        );
        if (resized is null)
        {
            return original;
        }

        // The original is released only after a successful resize. The caller owns whichever
        // bitmap is returned.
        original.Dispose();

        TryWrite(thumbnailPath, resized);
        return resized;
    }

    private string GetThumbnailPath(FileInfo source, int width)
    {
        // Invariant culture keeps the key text, and so the hash, the same across locales.
        var key = string.Create(
            CultureInfo.InvariantCulture,
            $"{source.FullName}\n{source.Length}\n{source.LastWriteTimeUtc.Ticks}\n{width}"
        );

        var hash = XxHash128.HashToUInt128(System.Text.Encoding.UTF8.GetBytes(key));

        // x32 writes the 128-bit hash as 32 zero-padded hex digits.
        return Path.Combine(folder, $"{hash:x32}.webp");
    }

    private static SKBitmap? DecodeFile(string path)
    {
        using var stream = new SKFileStream(path);
        return SKBitmap.Decode(stream);
    }

    private static SKBitmap? TryDecodeThumbnail(string thumbnailPath)
    {
        try
        {
            var info = new FileInfo(thumbnailPath);
            if (!info.Exists)
            {
                return null;
            }

            if (DateTime.UtcNow - info.LastWriteTimeUtc > TouchInterval)
            {
                TryTouch(info);
            }

            if (DecodeFile(thumbnailPath) is { } cached)
            {
                return cached;
            }

            // A cache file that exists but fails to decode is deleted, so the next call makes it
            // again.
            info.Delete();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Logger.Debug(e, "Could not read thumbnail {Path}", thumbnailPath);
        }

        return null;
    }

    private static void TryTouch(FileInfo info)
    {
        try
        {
            info.LastWriteTimeUtc = DateTime.UtcNow;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    private void TryWrite(string thumbnailPath, SKBitmap thumbnail)
    {
        // A unique temporary name stops concurrent writers of the same thumbnail from colliding.
        // The move with overwrite means readers only ever see a complete file.
        var temporaryPath = $"{thumbnailPath}.{Guid.NewGuid():N}.tmp";
        try
        {
            using var data = thumbnail.Encode(SKEncodedImageFormat.Webp, WebpQuality);

            if (data is null)
            {
                return;
            }

            Directory.CreateDirectory(folder);

            using (var file = File.Create(temporaryPath))
            {
                data.SaveTo(file);
            }

            File.Move(temporaryPath, thumbnailPath, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Logger.Debug(e, "Could not write thumbnail {Path}", thumbnailPath);
            TryDelete(temporaryPath);
        }
    }

    private void StartPruneOnce()
    {
        // Exchange returns the earlier value, so only the first caller sees 0 and starts the
        // prune.
        if (Interlocked.Exchange(ref pruneStarted, 1) != 0)
        {
            return;
        }

        Task.Run(Prune)
            .SafeFireAndForget(exception => Logger.Warn(exception, "Thumbnail cache prune failed"));
    }

    private void Prune()
    {
        if (!Directory.Exists(folder))
        {
            return;
        }

        var cutoff = DateTime.UtcNow - UnusedLifetime;
        var deleted = 0;
        foreach (var info in new DirectoryInfo(folder).EnumerateFiles())
        {
            // Temporary files older than an hour are treated as left over from interrupted writes.
            // Younger ones may still be in the middle of being written.
            var staleTemporaryFile =
                info.Extension == ".tmp" && info.LastWriteTimeUtc < DateTime.UtcNow.AddHours(-1);

            if (info.LastWriteTimeUtc < cutoff || staleTemporaryFile)
            {
                // Only deletions that succeed are counted for the log.
                deleted += TryDelete(info.FullName) ? 1 : 0;
            }
        }

        if (deleted > 0)
        {
            Logger.Info("Pruned {Count} unused thumbnails", deleted);
        }
    }

    private static bool TryDelete(string path)
    {
        try
        {
            File.Delete(path);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
