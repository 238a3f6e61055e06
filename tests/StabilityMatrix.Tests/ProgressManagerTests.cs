/*
 * Tests the download and notification lists of ProgressManagerViewModel as App.Services returns
 * it. Downloads come from ITrackedDownloadService and are served by FileServer, a loopback
 * HttpListener. FileServer sends a fixed 512 KiB body in 16 KiB chunks and records each Range
 * header it gets. Its delay between chunks decides whether a transfer finishes at once or is slow
 * enough to pause. The tests poll the view model with Wait.Until rather than assume its lists are
 * current when a download's own task completes.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

public class ProgressManagerTests
{
    /// <summary>
    /// Resolved from the app's services on each use, so the tests all read the instance those
    /// services hand out.
    /// </summary>
    private static ProgressManagerViewModel ViewModel => App.Services.GetRequiredService<ProgressManagerViewModel>();

    /// <summary>
    /// Each download goes to its own GUID-named temp folder but always as model.bin, the name
    /// matched as the list item's title.
    /// </summary>
    private static TrackedDownload NewDownload(FileServer server) =>
        App.Services.GetRequiredService<ITrackedDownloadService>()
            .NewDownload(server.Url, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "model.bin"));

    [AvaloniaFact]
    public async Task Download_ShowsOnPage_ReachesFullProgress_AndClearFinishedRemovesIt()
    {
        // No delay between chunks, so the transfer completes quickly.
        using var server = new FileServer(0);
        var window = new Window { Content = ViewLocator.GetView(ViewModel) };
        window.Show();

        var download = NewDownload(server);
        download.Start();
        await download.WaitForCompletion();
        // The list item is updated apart from the download task, so it is polled for.
        await Until(() => ViewModel.Downloads.Any(d => d.Title == "model.bin" && d.IsCompleted));

        var item = ViewModel.Downloads.Single(d => d.IsCompleted && d.Title == "model.bin");
        await Until(() => item.Progress.Percentage == 100);
        Assert.Equal(server.Content, File.ReadAllBytes(download.DownloadPath));
        // Layout is run so the visual tree holds the item's TextBlock before it is searched.
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "model.bin");

        // The button is found by its label and its command run directly, without a pointer click.
        var clear = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Clear Finished");
        clear.Command!.Execute(null);
        Assert.DoesNotContain(item, ViewModel.Downloads);
        window.Close();
        window.Content = null; // the page is a singleton: free it for the main window

    }

    [AvaloniaFact]
    public async Task PauseKeepsPartialFile_ResumeContinuesIt_CancelRemovesIt()
    {
        var viewModel = ViewModel;
        // A 10 ms wait after each of the 32 chunks gives at least about a third of a second in
        // which to pause mid-transfer.
        using var server = new FileServer(10);
        var download = NewDownload(server);
        download.Start();
        // Waits for bytes to have arrived, so pausing leaves a partial temp file.
        await Until(() => viewModel.Downloads.OfType<DownloadProgressItemViewModel>().Any(d => d.IsWorking && d.Progress.Current > 0));
        var item = viewModel.Downloads.OfType<DownloadProgressItemViewModel>().Single(d => d.IsWorking);

        item.PauseCommand.Execute(null);
        await Until(() => item.IsPaused);
        var partial = new FileInfo(download.TempPath).Length;
        // The partial file is neither empty nor complete: between 1 and 524287 bytes.
        Assert.InRange(partial, 1, server.Content.Length - 1);

        item.ResumeCommand.Execute(null);
        await download.WaitForCompletion();
        // Resume asked for the rest starting at the partial file's length, e.g. "bytes=49152-",
        // not the whole body again.
        Assert.Contains($"bytes={partial}-", server.Ranges);
        // The joined file matches the served body byte for byte.
        Assert.Equal(server.Content, File.ReadAllBytes(download.DownloadPath));

        var cancelled = NewDownload(server);
        cancelled.Start();
        // Cancels only after data has arrived, so there is a temp file for the cancel to remove.
        await Until(() => cancelled.DownloadedBytes > 0);
        cancelled.Cancel();
        // Awaiting a cancelled download throws OperationCanceledException or a subclass; the state
        // is Cancelled and neither the temp nor the final file remains.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(cancelled.WaitForCompletion);
        Assert.Equal(ProgressState.Cancelled, cancelled.State);
        Assert.False(File.Exists(cancelled.TempPath) || File.Exists(cancelled.DownloadPath));
    }

    [AvaloniaFact]
    public void Notifications_ListShown_MarkAllRead_AndClear()
    {
        var notifications = App.Services.GetRequiredService<INotificationService>();
        notifications.Show("Queue", "Not connected", NotificationType.Warning);
        notifications.Show("Done", "", NotificationType.Success);

        // Newest first: "Done", shown second, heads the list; only the first two are taken, since
        // the list belongs to the shared view model.
        var shown = ViewModel.Notifications.Take(2).ToList();
        Assert.Equal(["Done", "Queue"], shown.Select(n => n.Title));
        Assert.All(shown, n => Assert.True(n.ShowStatusIndicator));

        ViewModel.MarkAllNotificationsRead.Execute(null);
        // Marking all read clears the indicator on every entry, not only these two.
        Assert.All(ViewModel.Notifications, n => Assert.False(n.ShowStatusIndicator));

        // Dismiss removes a single entry; Clear then empties the whole list.
        shown[0].DismissCommand.Execute(null);
        Assert.DoesNotContain(shown[0], ViewModel.Notifications);
        ViewModel.ClearNotifications.Execute(null);
        Assert.Empty(ViewModel.Notifications);
    }

    /// <summary>
    /// Serves 512 KiB on 127.0.0.1, 16 KiB at a time with a pause between, honouring "Range: bytes=N-".
    /// </summary>
    private sealed class FileServer : IDisposable
    {
        private readonly HttpListener listener = new();
        /// <summary>
        /// Milliseconds to wait after each chunk; 0 sends chunks back to back.
        /// </summary>
        private readonly int delay;

        public byte[] Content { get; } = Enumerable.Range(0, 512 * 1024).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// One entry per request, null when it had no Range header; written under a lock since each
        /// request runs on its own task.
        /// </summary>
        public List<string?> Ranges { get; } = [];

        public Uri Url { get; }

        public FileServer(int delay)
        {
            this.delay = delay;
            // Binding to port 0 lets the OS pick a free port, which is read back and released for
            // HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Url = new Uri($"http://127.0.0.1:{port}/model.bin");
            // Accepts requests in the background and hands each to its own task, so a paused
            // transfer still in progress does not hold up the resume request.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => ServeAsync(context));
                }
            });
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            var range = context.Request.Headers["Range"];
            lock (Ranges)
                Ranges.Add(range);
            // Takes the number between "bytes=" and the trailing dash: "bytes=49152-" gives 49152;
            // no header gives 0.
            var start = range is null ? 0 : int.Parse(range["bytes=".Length..].TrimEnd('-'));
            var response = context.Response;
            // Only a non-zero start is answered as partial content, e.g. 206 with "bytes
            // 49152-524287/524288"; a request from 0 gets the whole body with the default status.
            if (start > 0)
            {
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {start}-{Content.Length - 1}/{Content.Length}");
            }
            // Length of the part sent: 524288 - 49152 = 475136 for that example.
            response.ContentLength64 = Content.Length - start;
            try
            {
                // Sends 16 KiB slices, the last one shorter if less remains.
                for (var i = start; i < Content.Length; i += 16384)
                {
                    await response.OutputStream.WriteAsync(Content.AsMemory(i, Math.Min(16384, Content.Length - i)));
                    await Task.Delay(delay);
                }
                // Completes the response; skipped when a write throws.
                response.Close();
            }
            catch (HttpListenerException)
            {
                // The client stopped reading (pause or cancel).
            }
        }

        public void Dispose() => listener.Close();
    }
}
