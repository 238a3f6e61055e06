using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace StabilityMatrix.Avalonia.Controls.VendorLabs.Cache;

/// <summary>
/// Keeps downloaded images as files in a folder, named by their URL's hash, so each is fetched once.
/// The folder is asked for at each fetch, so it can lie in a data folder chosen after start.
/// </summary>
public class ImageCache(Func<string> folder)
{
    private static readonly HttpClient Http = new();
    private readonly ConcurrentDictionary<Uri, Task<Uri>> fetches = new();

    public string Folder => folder();

    /// <summary>
    /// The cached file of the image at the URL, downloaded first if needed; the URL itself when it cannot be fetched.
    /// </summary>
    public async Task<Uri> GetFileUriAsync(Uri url)
    {
        var file = await fetches.GetOrAdd(url, FetchAsync);
        if (file == url)
            fetches.TryRemove(url, out _); // try again next time
        else if (!File.Exists(file.LocalPath)) // the cached file is gone (another data folder, a cleared cache)
        {
            fetches.TryRemove(url, out _);
            file = await fetches.GetOrAdd(url, FetchAsync);
        }
        return file;
    }

    private async Task<Uri> FetchAsync(Uri url)
    {
        var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url.AbsoluteUri)))[..32];
        var path = Path.Combine(Folder, name + Path.GetExtension(url.AbsolutePath));
        if (File.Exists(path))
            return new Uri(path);
        try
        {
            var bytes = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
            Directory.CreateDirectory(Folder);
            var partial = path + ".partial";
            await File.WriteAllBytesAsync(partial, bytes).ConfigureAwait(false);
            File.Move(partial, path, overwrite: true);
            return new Uri(path);
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException)
        {
            return url;
        }
    }
}
