/*
 * Hands out downloads that all share one HttpClient and announces each new one through
 * DownloadAdded.
 */
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Services;

public class TrackedDownloadService : ITrackedDownloadService
{
    /// <summary>
    /// No timeout, so long downloads are not cut off by HttpClient's default limit.
    /// </summary>
    private readonly HttpClient httpClient = new() { Timeout = Timeout.InfiniteTimeSpan };

    public event EventHandler<TrackedDownload>? DownloadAdded;

    public TrackedDownload NewDownload(Uri downloadUrl, FilePath downloadPath)
    {
        var download = new TrackedDownload(httpClient, downloadUrl, downloadPath);
        DownloadAdded?.Invoke(this, download);
        return download;
    }
}
