using Avalonia.Threading;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// A download of the tracked download service on the progress page.
/// </summary>
public class DownloadProgressItemViewModel : PausableProgressItemViewModelBase
{
    private readonly TrackedDownload download;

    public DownloadProgressItemViewModel(TrackedDownload download)
    {
        this.download = download;
        Title = download.DownloadPath.Name;
        download.ProgressUpdate += (_, report) => Report(report);
        // State drives bound flags, so its changes are posted to the UI thread.
        download.ProgressStateChanged += (_, state) => Dispatcher.UIThread.Post(() => State = state);
        // Read after subscribing, so a change made in between is not missed.
        State = download.State;
    }

    protected override void Pause() => download.Pause();

    protected override void Resume() => download.Resume();

    protected override void Cancel() => download.Cancel();
}
