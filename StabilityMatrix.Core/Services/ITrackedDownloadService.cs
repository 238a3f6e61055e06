using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// Every download of the program goes through here, so the progress page can list it. Use:
/// <c>var download = service.NewDownload(url, file); download.Start(); await download.WaitForCompletion();</c>
/// </summary>
public interface ITrackedDownloadService
{
    /// <summary>
    /// Raised for each new download, on the thread that made it.
    /// </summary>
    event EventHandler<TrackedDownload>? DownloadAdded;

    /// <summary>
    /// A download of the URL to the file, not started yet.
    /// </summary>
    TrackedDownload NewDownload(Uri downloadUrl, FilePath downloadPath);
}
