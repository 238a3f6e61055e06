using System.Net;
using System.Net.Http.Headers;
using NLog;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Progress;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// One download of a URL to a file, made by ITrackedDownloadService. The bytes go to a ".partial"
/// file beside the destination, renamed to it when complete. Pause keeps the partial file and
/// Resume continues it with an HTTP Range request; Cancel deletes it.
/// </summary>
public class TrackedDownload
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly HttpClient httpClient;
    private readonly Lock gate = new();
    private readonly TaskCompletionSource completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private CancellationTokenSource? runCancellation;
    private ProgressState stopAs;

    internal TrackedDownload(HttpClient httpClient, Uri sourceUrl, FilePath downloadPath)
    {
        this.httpClient = httpClient;
        SourceUrl = sourceUrl;
        DownloadPath = downloadPath;
    }

    public Uri SourceUrl { get; }

    public FilePath DownloadPath { get; }

    public FilePath TempPath => new(DownloadPath.FullPath + ".partial");

    public ProgressState State { get; private set; }

    public long DownloadedBytes { get; private set; }

    /// <summary>
    /// The file's length, 0 while unknown.
    /// </summary>
    public long TotalBytes { get; private set; }

    public Exception? Exception { get; private set; }

    /// <summary>
    /// Raised from the download's thread as bytes arrive, at most every 100 ms, and once at the end.
    /// </summary>
    public event EventHandler<ProgressReport>? ProgressUpdate;

    public event EventHandler<ProgressState>? ProgressStateChanged;

    /// <summary>
    /// Completes when the file is in place; faults when the download fails, is cancelled when it
    /// is cancelled.
    /// </summary>
    public Task WaitForCompletion() => completion.Task;

    /// <summary>
    /// Starts the download, or continues it when paused.
    /// </summary>
    public void Start()
    {
        CancellationToken cancellationToken;
        lock (gate)
        {
            if (State is not (ProgressState.Inactive or ProgressState.Paused))
                return;
            runCancellation = new CancellationTokenSource();
            cancellationToken = runCancellation.Token;
            SetState(ProgressState.Working);
        }
        _ = Task.Run(() => RunAsync(cancellationToken));
    }

    public void Resume() => Start();

    public void Pause()
    {
        lock (gate)
        {
            if (State != ProgressState.Working)
                return;
            stopAs = ProgressState.Paused;
            runCancellation!.Cancel();
        }
    }

    public void Cancel()
    {
        lock (gate)
        {
            if (State == ProgressState.Working)
            {
                stopAs = ProgressState.Cancelled;
                runCancellation!.Cancel();
            }
            else if (State is ProgressState.Inactive or ProgressState.Paused)
            {
                Stop(ProgressState.Cancelled);
            }
        }
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            await DownloadAsync(cancellationToken).ConfigureAwait(false);
            File.Move(TempPath, DownloadPath, true);
            lock (gate)
                SetState(ProgressState.Success);
            completion.TrySetResult();
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            lock (gate)
            {
                if (stopAs == ProgressState.Paused)
                    SetState(ProgressState.Paused);
                else
                    Stop(ProgressState.Cancelled);
            }
        }
        catch (Exception e)
        {
            Logger.Warn(e, "Download of {Url} failed", SourceUrl);
            Exception = e;
            lock (gate)
                Stop(ProgressState.Failed);
        }
    }

    private async Task DownloadAsync(CancellationToken cancellationToken)
    {
        DownloadPath.Directory?.Create();
        var existing = TempPath.Exists ? new FileInfo(TempPath).Length : 0;

        using var request = new HttpRequestMessage(HttpMethod.Get, SourceUrl);
        if (existing > 0)
            request.Headers.Range = new RangeHeaderValue(existing, null);

        using var response = await httpClient
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        // A server that ignores the range sends the whole file again.
        if (response.StatusCode != HttpStatusCode.PartialContent)
            existing = 0;
        var headers = response.Content.Headers;
        TotalBytes = headers.ContentRange?.Length ?? existing + headers.ContentLength ?? 0;
        DownloadedBytes = existing;

        await using var file = new FileStream(TempPath, existing > 0 ? FileMode.Append : FileMode.Create);
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        var buffer = new byte[81920];
        var lastReport = 0L;
        int read;
        while ((read = await stream.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await file.WriteAsync(buffer.AsMemory(0, read), CancellationToken.None).ConfigureAwait(false);
            DownloadedBytes += read;
            if (Environment.TickCount64 - lastReport >= 100)
            {
                lastReport = Environment.TickCount64;
                ReportProgress();
            }
        }
        ReportProgress();
    }

    private void ReportProgress()
    {
        var message = TotalBytes > 0
            ? $"{DownloadedBytes / 1048576d:0.0} / {TotalBytes / 1048576d:0.0} MB"
            : $"{DownloadedBytes / 1048576d:0.0} MB";
        ProgressUpdate?.Invoke(this, new ProgressReport(DownloadedBytes, TotalBytes, message));
    }

    /// <summary>
    /// Ends the download without its file: the partial file is deleted.
    /// </summary>
    private void Stop(ProgressState state)
    {
        try
        {
            File.Delete(TempPath);
        }
        catch (IOException e)
        {
            Logger.Warn(e, "Could not delete {File}", TempPath);
        }
        SetState(state);
        if (state == ProgressState.Failed)
            completion.TrySetException(Exception!);
        else
            completion.TrySetCanceled();
    }

    private void SetState(ProgressState state)
    {
        State = state;
        ProgressStateChanged?.Invoke(this, state);
    }
}
