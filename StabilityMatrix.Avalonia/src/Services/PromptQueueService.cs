/*
 * Keeps a persisted queue of prompt items and runs them one at a time against the inference
 * backend. StartProcessing launches a background loop. The loop takes the first Pending item on
 * the UI dispatcher and restores that item's saved project state into a view model from a fresh
 * scope. It then runs the generation with a per-item cancellation token and records the status,
 * the output paths and a decoded thumbnail. A ProgressMirror copies live progress and preview
 * changes onto the item for the whole run. Collection changes and non-transient item changes
 * schedule a debounced JSON write into the library directory, the file is reloaded whenever that
 * directory is set, and Dispose flushes any write still owed.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Avalonia.Controls.Notifications;
using Avalonia.Media.Imaging;
using AsyncAwaitBestPractices;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Injectio.Attributes;
using NLog;
using StabilityMatrix.Avalonia.Extensions;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Core.Exceptions;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Services;

[RegisterSingleton<IPromptQueueService, PromptQueueService>]
[SuppressMessage("Performance", "CA1822:Mark members as static")]
public partial class PromptQueueService : ObservableObject, IPromptQueueService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The same options are used to read and write the queue file, so both sides agree on its
    /// format.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new() { WriteIndented = true };
    private const string QueueFileName = "prompt-queue.json";

    private readonly ISettingsManager settingsManager;
    private readonly IServiceManager<ViewModelBase> vmFactory;
    private readonly IInferenceClientManager clientManager;
    private readonly INotificationService notificationService;

    /// <summary>
    /// Mirrors a view model's output progress and preview image onto a queue item.
    /// </summary>
    private sealed class ProgressMirror : IDisposable
    {
        private readonly InferenceGenerationViewModelBase generationViewModel;
        private readonly PromptQueueItem item;
        /// <summary>
        /// Volatile because Dispose sets it on the caller's thread while the posted UI callbacks
        /// read it; an update already queued before disposal is then dropped instead of landing on
        /// the item.
        /// </summary>
        private volatile bool isDisposed;

        /// <summary>
        /// Subscribes in the constructor, so the mirror keeps receiving events until Dispose
        /// unhooks it; ProcessItemCoreAsync disposes it in its finally block.
        /// </summary>
        public ProgressMirror(InferenceGenerationViewModelBase generationViewModel, PromptQueueItem item)
        {
            this.generationViewModel = generationViewModel;
            this.item = item;

            generationViewModel.OutputProgress.PropertyChanged += OnProgressChanged;
            generationViewModel.ImageGalleryCardViewModel.PropertyChanged += OnGalleryChanged;
        }

        private void OnProgressChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The values are sampled on the raising thread before posting, so the UI callback
            // writes this snapshot rather than whatever the view model holds later.
            var progress = generationViewModel.OutputProgress;
            var value = progress.Value;
            var max = progress.Maximum;
            var text = progress.Text;

            Dispatcher.UIThread.Post(() =>
            {
                if (isDisposed)
                    return;

                // Converts the value to a percentage of Maximum; when Maximum is zero or negative,
                // the raw value is shown unchanged.
                item.Progress = max > 0 ? value / max * 100 : value;
                item.ProgressText = text;
            });
        }

        private void OnGalleryChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var viewModel = generationViewModel.ImageGalleryCardViewModel;
            // Only PreviewImage changes are mirrored; every other gallery property change is
            // ignored here.
            if (e.PropertyName != nameof(viewModel.PreviewImage))
                return;

            var preview = viewModel.PreviewImage;

            Dispatcher.UIThread.Post(() =>
            {
                if (isDisposed)
                    return;

                // The preview bitmap belongs to the view model, which releases it; the item only
                // shows it.
                item.PreviewImage = preview;
            });
        }

        public void Dispose()
        {
            // The flag is raised before unsubscribing so that callbacks already posted to the
            // dispatcher also become no-ops.
            isDisposed = true;
            generationViewModel.OutputProgress.PropertyChanged -= OnProgressChanged;
            generationViewModel.ImageGalleryCardViewModel.PropertyChanged -= OnGalleryChanged;
        }
    }

    /// <summary>
    /// Owned by the UI dispatcher; every add, remove, move or clear schedules a save through the
    /// handler attached in the constructor.
    /// </summary>
    public ObservableCollection<PromptQueueItem> Items { get; } = [];

    /// <summary>
    /// True from StartProcessing until the loop's finally block (or the fault handler) posts false
    /// back on the UI thread.
    /// </summary>
    [ObservableProperty]
    private bool isProcessing;

    /// <summary>
    /// Bindable mirror of stopRequested; the loop itself reads the volatile field, because it runs
    /// off the UI thread.
    /// </summary>
    [ObservableProperty]
    private bool isStopRequested;

    /// <summary>
    /// Set on the UI thread when an item starts running and cleared when it finishes or the loop
    /// ends.
    /// </summary>
    [ObservableProperty]
    private PromptQueueItem? currentItem;

    /// <summary>
    /// Serializes file writes between the debounced save and the synchronous flush in Dispose.
    /// </summary>
    private readonly object saveLock = new();
    /// <summary>
    /// Guards currentItemCts, which ProcessItemCoreAsync installs and clears while CancelCurrent
    /// may read it from another thread.
    /// </summary>
    private readonly object currentItemLock = new();
    /// <summary>
    /// Holds the token source of the newest scheduled save; it is swapped with Interlocked.Exchange
    /// so that each new request cancels the previous one.
    /// </summary>
    private volatile CancellationTokenSource? delayedSaveCts;
    /// <summary>
    /// Saves are skipped until a load has finished, so an empty collection is never written over an
    /// existing queue file.
    /// </summary>
    private volatile bool isLoaded;
    /// <summary>True when state changed since the last successful write.</summary>
    private volatile bool savePending;
    /// <summary>
    /// Non-null only while an item is generating; null between items, which turns CancelCurrent
    /// into a no-op.
    /// </summary>
    private CancellationTokenSource? currentItemCts;
    /// <summary>
    /// Checked only between items, so a stop lets the running item finish; use CancelCurrent to
    /// abort that item.
    /// </summary>
    private volatile bool stopRequested;

    public PromptQueueService(
        ISettingsManager settingsManager,
        IServiceManager<ViewModelBase> vmFactory,
        IInferenceClientManager clientManager,
        INotificationService notificationService
    )
    {
        this.settingsManager = settingsManager;
        this.vmFactory = vmFactory;
        this.clientManager = clientManager;
        this.notificationService = notificationService;

        // Each time a library directory is set, the queue is reloaded from that directory.
        settingsManager.RegisterOnLibraryDirSet(_ =>
        {
            LoadAsync().SafeFireAndForget(ex => Logger.Warn(ex, "Failed to load prompt queue"));
        });

        // Covers Add, Remove, Move and Clear; changes to an item's properties are caught
        // separately by OnItemPropertyChanged.
        Items.CollectionChanged += (_, _) => RequestSave();
    }

    /// <summary>
    /// Recomputed on every access, so it always points into the current library directory.
    /// </summary>
    private FilePath QueueFile => settingsManager.LibraryDir.JoinFile(QueueFileName);

    // MARK: Commands

    public void Enqueue(PromptQueueItem item)
    {
        // Handlers are attached before the add, so every later status change on the item is also
        // persisted.
        AttachItemHandlers(item);
        Items.Add(item);
    }

    public void Remove(PromptQueueItem item)
    {
        // Cancel first so DisposePreview never frees a bitmap that
        // ProcessItemCoreAsync might still write a progress tick to.
        if (item == CurrentItem)
        {
            CancelCurrent();
        }
        else
        {
            DisposePreview(item);
        }

        // Detaching stops a removed item's later property changes from triggering saves.
        DetachItemHandlers(item);
        Items.Remove(item);
    }

    public void Requeue(PromptQueueItem item)
    {
        // Only Completed, Failed or Cancelled items are reset; Pending or Running items are left
        // untouched.
        if (!IsFinished(item))
            return;

        // Resets the item to a clean Pending state; the Status change raises a property change, so
        // the reset is persisted.
        DisposePreview(item);
        item.Status = PromptQueueItemStatus.Pending;
        item.Progress = 0;
        item.ProgressText = null;
        item.ErrorMessage = null;
        item.StartedAt = null;
        item.CompletedAt = null;
        item.OutputImagePaths = [];
    }

    public void RequeueAllFinished()
    {
        // ToList takes a snapshot first, because Requeue changes Status, the very value the filter
        // depends on.
        foreach (var item in Items.Where(IsFinished).ToList())
        {
            Requeue(item);
        }
    }

    public void MoveUp(PromptQueueItem item)
    {
        var index = Items.IndexOf(item);
        // Index 0 (already first) and -1 (not in the list) are both ignored.
        if (index > 0)
        {
            Items.Move(index, index - 1);
        }
    }

    public void MoveDown(PromptQueueItem item)
    {
        var index = Items.IndexOf(item);
        // Ignores the last item and items not in the list; the loop runs items in list order, so
        // moving an item changes when it runs.
        if (index >= 0 && index < Items.Count - 1)
        {
            Items.Move(index, index + 1);
        }
    }

    public void ClearFinished()
    {
        // Snapshot first, because removing while enumerating Items would throw.
        foreach (var item in Items.Where(IsFinished).ToList())
        {
            DisposePreview(item);
            DetachItemHandlers(item);
            Items.Remove(item);
        }
    }

    public void ClearPending()
    {
        // Only Pending items are removed; the running item and finished items stay.
        foreach (var item in Items.Where(x => x.Status == PromptQueueItemStatus.Pending).ToList())
        {
            DisposePreview(item);
            DetachItemHandlers(item);
            Items.Remove(item);
        }
    }

    private static bool IsFinished(PromptQueueItem item) =>
        item.Status is PromptQueueItemStatus.Completed or PromptQueueItemStatus.Failed
            or PromptQueueItemStatus.Cancelled;

    /// <summary>
    /// The reference is cleared before disposal so that nothing bound to the item is left showing a
    /// disposed bitmap.
    /// </summary>
    private static void DisposePreview(PromptQueueItem item)
    {
        var current = item.PreviewImage;
        item.PreviewImage = null;
        current?.Dispose();
    }

    // MARK: Processing

    public void StartProcessing()
    {
        // A second call while the loop is already running does nothing.
        if (IsProcessing)
            return;

        // Without a backend connection nothing starts; the warning appears only when pending work
        // would have run.
        if (!clientManager.IsConnected)
        {
            if (Items.Any(x => x.Status == PromptQueueItemStatus.Pending))
            {
                notificationService.Show(
                    Resources.Label_PromptQueue,
                    Resources.Label_PromptQueueNotConnected,
                    NotificationType.Warning
                );
            }
            return;
        }

        // Flags are reset before the loop starts, so a stop requested during an earlier run does
        // not end this one at once.
        stopRequested = false;
        IsStopRequested = false;
        IsProcessing = true;

        // The loop's own finally block also resets these flags; this handler additionally logs a
        // fault that escapes the loop.
        ProcessLoopAsync().SafeFireAndForget(ex =>
        {
            Logger.Error(ex, "Prompt queue processing loop faulted");
            Dispatcher.UIThread.Post(() =>
            {
                IsProcessing = false;
                IsStopRequested = false;
            });
        });
    }

    public void StopProcessing()
    {
        // Ignored when no loop is running or a stop is already pending.
        if (!IsProcessing || stopRequested)
            return;

        stopRequested = true;
        IsStopRequested = true;
    }

    public void CancelCurrent()
    {
        // The lock ensures it sees either the source that is currently installed or null, never a
        // half-replaced one.
        lock (currentItemLock)
        {
            try
            {
                currentItemCts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The current item's CTS was disposed between sampling and
                // cancelling — that item has already finished, so there is
                // nothing left to cancel.
            }
        }
    }

    private async Task ProcessLoopAsync()
    {
        try
        {
            while (!stopRequested)
            {
                // Items is read on the UI thread; the first Pending item in list order runs next,
                // so reordering and requeueing take effect between items.
                var item = await Dispatcher
                    .UIThread.InvokeAsync(
                        () => Items.FirstOrDefault(x => x.Status == PromptQueueItemStatus.Pending)
                    )
                    .GetTask()
                    .ConfigureAwait(false);

                // No pending work left ends the loop, and the finally block marks processing as
                // stopped.
                if (item is null)
                    break;

                // The connection is checked before each item; a disconnect stops the loop and
                // leaves that item Pending.
                if (!clientManager.IsConnected)
                {
                    await Dispatcher
                        .UIThread.InvokeAsync(() =>
                        {
                            notificationService.Show(
                                Resources.Label_PromptQueue,
                                Resources.Label_PromptQueueNotConnected,
                                NotificationType.Warning
                            );
                        })
                        .GetTask()
                        .ConfigureAwait(false);
                    break;
                }

                try
                {
                    // Errors thrown outside ProcessItemCoreAsync's own handlers mark the item
                    // Failed, and the loop then moves on to the next item.
                    await ProcessItemAsync(item).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unexpected error processing prompt queue item {Id}", item.Id);
                    SetFailed(item, ex.Message);
                }
            }
        }
        finally
        {
            // Posted and not awaited, so callers may briefly still see IsProcessing as true after
            // the loop has returned.
            Dispatcher.UIThread.Post(() =>
            {
                CurrentItem = null;
                IsProcessing = false;
                IsStopRequested = false;
            });
        }
    }

    /// <summary>
    /// Creates a fresh view model scope for an item, so the user's own tab is
    /// never clobbered by the restored state.
    /// </summary>
    private async Task ProcessItemAsync(PromptQueueItem item)
    {
        var scope = vmFactory.CreateScope();
        try
        {
            await ProcessItemCoreAsync(scope, item).ConfigureAwait(false);
        }
        finally
        {
            // The scope is disposed on the UI thread even when processing throws, releasing the
            // view models it created.
            await Dispatcher.UIThread.InvokeAsync(scope.Dispose).GetTask().ConfigureAwait(false);
        }
    }

    private async Task ProcessItemCoreAsync(IServiceManagerScope<ViewModelBase> scope, PromptQueueItem item)
    {
        // A project type with no view model mapping fails the item without creating anything.
        var vmType = item.ProjectType.ToViewModelType();
        if (vmType is null)
        {
            SetFailed(item, $"Unsupported project type: {item.ProjectType}");
            return;
        }

        InferenceGenerationViewModelBase? generationViewModel = null;

        await Dispatcher
            .UIThread.InvokeAsync(() =>
            {
                // If the resolved object is not a generation view model, generationViewModel stays
                // null and the check after this call fails the item.
                if (scope.ServiceManager.Get(vmType) is not InferenceGenerationViewModelBase vm)
                    return;

                var state = item.Project.State;
                if (state is not null)
                {
                    // The saved project state is loaded into the freshly scoped view model, never
                    // into an open tab.
                    vm.LoadStateFromJsonObject(state);
                }

                item.Status = PromptQueueItemStatus.Running;
                item.StartedAt = DateTimeOffset.Now;
                item.Progress = 0;
                item.ProgressText = null;
                item.ErrorMessage = null;

                // Status, timestamps and CurrentItem all change in one UI callback, so bindings
                // never see a half-started item.
                CurrentItem = item;
                generationViewModel = vm;
            })
            .GetTask()
            .ConfigureAwait(false);

        if (generationViewModel is null)
        {
            SetFailed(item, $"Could not create view model for {item.ProjectType}");
            return;
        }

        // Created under the lock so that CancelCurrent, called from any thread, sees the new
        // source before generation begins.
        CancellationTokenSource cts;
        lock (currentItemLock)
        {
            cts = new CancellationTokenSource();
            currentItemCts = cts;
        }
        // Attached only after the state is loaded, so restoring state does not push stray progress
        // onto the item.
        var mirror = new ProgressMirror(generationViewModel, item);

        var completed = false;

        try
        {
            // InvokeAsync<Task> only starts the generation on the UI thread and hands back its
            // task; awaiting that task afterwards waits for the generation itself.
            var generation = await Dispatcher
                .UIThread.InvokeAsync<Task>(() => generationViewModel.RunGenerationForQueueAsync(cts.Token))
                .GetTask()
                .ConfigureAwait(false);
            await generation.ConfigureAwait(false);

            await Dispatcher
                .UIThread.InvokeAsync(() =>
                {
                    // Outputs are captured from the gallery before Completed is set, so a save
                    // triggered by the status change already includes the paths.
                    CaptureOutputs(generationViewModel, item);
                    item.Status = PromptQueueItemStatus.Completed;
                    item.Progress = 100;
                    item.ProgressText = null;
                    item.CompletedAt = DateTimeOffset.Now;
                })
                .GetTask()
                .ConfigureAwait(false);
            // Set only after the whole success path ran, which gates the thumbnail load below.
            completed = true;
        }
        catch (OperationCanceledException)
        {
            // The user's choice (stop/remove), not a failure — a cancellation
            // may well carry no message at all.
            await Dispatcher
                .UIThread.InvokeAsync(() =>
                {
                    item.Status = PromptQueueItemStatus.Cancelled;
                    item.CompletedAt = DateTimeOffset.Now;
                    item.ProgressText = null;
                })
                .GetTask()
                .ConfigureAwait(false);
        }
        catch (ComfyNodeException e)
        {
            // ComfyNodeException.Message is empty by design; format the
            // structured node error for the queue card and log.
            Logger.Warn(e, "Prompt queue item {Id} failed on node execution", item.Id);
            SetFailed(item, FormatNodeError(e));
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Prompt queue item {Id} failed", item.Id);
            // The exception text becomes the message shown on the queue card.
            SetFailed(item, ex.Message);
        }
        finally
        {
            // Disposed first, so no further progress or preview posts reach the item once its
            // final state is set.
            mirror.Dispose();

            lock (currentItemLock)
            {
                // Cleared before disposal so that a later CancelCurrent does not reach a disposed
                // source; the catch in CancelCurrent covers the remaining race.
                currentItemCts = null;
            }
            cts.Dispose();

            await Dispatcher
                .UIThread.InvokeAsync(() =>
                {
                    // The live preview (the view model's bitmap) is dropped here. A completed item
                    // gets its thumbnail from its output file afterwards.
                    item.PreviewImage = null;
                    // Checked because a newer item could already own CurrentItem by the time this
                    // callback runs.
                    if (CurrentItem == item)
                    {
                        CurrentItem = null;
                    }
                })
                .GetTask()
                .ConfigureAwait(false);
        }

        // Outside the try/catch, so an incidental thumbnail load failure
        // can never mark a finished generation as Failed.
        if (completed)
        {
            // Fire-and-forget: the loop moves on to the next item while the thumbnail decodes in
            // the background.
            LoadOutputThumbnailAsync(item).SafeFireAndForget(ex =>
                Logger.Warn(ex, "Failed to load output thumbnail for queue item {Id}", item.Id));
        }
    }

    private async Task LoadOutputThumbnailAsync(PromptQueueItem item)
    {
        // Only the first output path is used; a missing path or a deleted file leaves the item
        // without a thumbnail.
        var path = item.OutputImagePaths.FirstOrDefault();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return;

        // Decode straight to a small width so only the thumbnail is ever held in
        // memory, not the full-size output image.
        var thumbnail = await Task.Run(() =>
            {
                using var stream = File.OpenRead(path);
                // Decodes to a width of 256 pixels on a thread-pool thread, keeping image decoding
                // off the UI thread.
                return Bitmap.DecodeToWidth(stream, 256, BitmapInterpolationMode.HighQuality);
            })
            .ConfigureAwait(false);

        await Dispatcher
            .UIThread.InvokeAsync(() =>
            {
                // The item may have been removed (or re-run) while decoding —
                // never touch a preview image owned elsewhere, and never leave a
                // decoded bitmap referenced by nothing.
                if (
                    !Items.Contains(item)
                    || item.Status != PromptQueueItemStatus.Completed
                )
                {
                    // Also covers an item that was requeued during the decode, since its status is
                    // then no longer Completed.
                    thumbnail.Dispose();
                    return;
                }

                var previous = item.PreviewImage;
                item.PreviewImage = thumbnail;
                // The old preview is disposed only after the new one is assigned, so bindings
                // never see a disposed bitmap.
                previous?.Dispose();
            })
            .GetTask()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Describes a node execution failure: the exception message is empty by design,
    /// the diagnostic lives in the structured error data.
    /// </summary>
    private static string FormatNodeError(ComfyNodeException e)
    {
        var data = e.ErrorData;
        // Without an exception message a fixed generic text is returned, whatever the node type
        // is.
        if (string.IsNullOrEmpty(data.ExceptionMessage))
            return "Node execution encountered an error";

        // With node type "Foo" and message "bar" the result is "Foo: bar"; without a node type it
        // is just "bar".
        return string.IsNullOrEmpty(data.NodeType)
            ? data.ExceptionMessage
            : $"{data.NodeType}: {data.ExceptionMessage}";
    }

    /// <summary>
    /// Posted rather than awaited, so the Failed state lands on the UI thread shortly after the
    /// call returns; this works from both the UI thread and background threads.
    /// </summary>
    private void SetFailed(PromptQueueItem item, string message)
    {
        Dispatcher.UIThread.Post(() =>
        {
            item.Status = PromptQueueItemStatus.Failed;
            item.ErrorMessage = message;
            item.CompletedAt = DateTimeOffset.Now;
            item.ProgressText = null;
        });
    }

    private static void CaptureOutputs(InferenceGenerationViewModelBase viewModel, PromptQueueItem item)
    {
        // Keeps only gallery images that have a local file path; other images are dropped.
        var paths = viewModel.ImageGalleryCardViewModel.ImageSources
            .Select(x => x.LocalFile?.FullPath)
            .Where(path => !string.IsNullOrEmpty(path))
            .Select(path => path!)
            .ToList();

        // Existing paths are kept when nothing was captured; Requeue clears them beforehand, so a
        // re-run that saves no files ends up with no paths.
        if (paths.Count > 0)
        {
            item.OutputImagePaths = paths;
        }
    }

    // MARK: Persistence

    private void AttachItemHandlers(PromptQueueItem item)
    {
        item.PropertyChanged += OnItemPropertyChanged;
    }

    private void DetachItemHandlers(PromptQueueItem item)
    {
        item.PropertyChanged -= OnItemPropertyChanged;
    }

    /// <summary>
    /// Transient progress churn must not trigger a disk write per progress tick.
    /// </summary>
    private static readonly HashSet<string> TransientProperties =
    [
        nameof(PromptQueueItem.PreviewImage),
        nameof(PromptQueueItem.Progress),
        nameof(PromptQueueItem.ProgressText),
    ];

    private void OnItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // A null property name, which means every property changed, still triggers a save.
        if (e.PropertyName is not null && TransientProperties.Contains(e.PropertyName))
            return;

        RequestSave();
    }

    private async Task LoadAsync()
    {
        List<PromptQueueItem>? loaded;
        try
        {
            // Captured once, so both the existence check and the read use the same directory.
            var file = QueueFile;
            // A data folder without a queue file starts with an empty queue (marked loaded, so
            // that the first save is not skipped).
            loaded = file.Exists
                ? JsonSerializer.Deserialize<List<PromptQueueItem>>(
                    await File.ReadAllTextAsync(file).ConfigureAwait(false),
                    SerializerOptions
                )
                : null;
            // Runs on the UI thread because it replaces the contents of the dispatcher-owned
            // Items.
            await Dispatcher
                .UIThread.InvokeAsync(() =>
                {
                    foreach (var item in Items)
                    {
                        // Old items release their previews and lose their save handlers before the
                        // list is cleared, so they cannot trigger saves afterwards.
                        DisposePreview(item);
                        DetachItemHandlers(item);
                    }

                    // On the first load this clear and the adds that follow are ignored for saving
                    // because isLoaded is still false; on a reload they schedule a single
                    // debounced save.
                    Items.Clear();

                    if (loaded is not null)
                    {
                        foreach (var item in loaded)
                        {
                            // Anything left running never actually finished.
                            if (item.Status == PromptQueueItemStatus.Running)
                            {
                                item.Status = PromptQueueItemStatus.Pending;
                                item.Progress = 0;
                                item.ProgressText = null;
                                item.StartedAt = null;
                            }

                            AttachItemHandlers(item);
                            Items.Add(item);
                        }
                    }

                    // Set only after the loaded items are in place, so the first save cannot write
                    // a half-filled list.
                    isLoaded = true;
                })
                .GetTask()
                .ConfigureAwait(false);

            // Thumbnails are decoded only for completed items that recorded at least one output
            // path.
            foreach (var item in loaded ?? [])
            {
                if (item.Status != PromptQueueItemStatus.Completed || item.OutputImagePaths.Count == 0)
                    continue;

                LoadOutputThumbnailAsync(item).SafeFireAndForget(ex =>
                    Logger.Warn(
                        ex,
                        "Failed to load output thumbnail for queue item {Id}",
                        item.Id
                    )
                );
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to load prompt queue");
            // Marked loaded even after a failure, so later changes are still saved.
            isLoaded = true;
        }
    }

    /// <summary>
    /// Debounces writes so a burst of changes (e.g. streaming output paths) produces
    /// a single disk write.
    /// </summary>
    private void RequestSave()
    {
        // No save is scheduled before a load has finished or while no library directory is set.
        if (!isLoaded || !settingsManager.IsLibraryDirSet)
            return;

        // Lets Dispose know that a change has not yet reached the disk.
        savePending = true;

        var cts = new CancellationTokenSource();
        var token = cts.Token;
        // Each request replaces the previous token source and cancels it, so only the last request
        // in a burst survives its delay.
        var prev = Interlocked.Exchange(ref delayedSaveCts, cts);
        try
        {
            prev?.Cancel();
        }
        catch (ObjectDisposedException) { }

        Task.Run(
            async () =>
            {
                try
                {
                    // With changes at 0, 200 and 400 ms, the first two delays are cancelled and a
                    // single save runs at roughly 900 ms.
                    await Task.Delay(TimeSpan.FromMilliseconds(500), token).ConfigureAwait(false);
                    // Cleared before the write; a change made during the write sets the flag again
                    // and schedules its own save.
                    savePending = false;
                    await SaveAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (ObjectDisposedException e)
                {
                    // Disposal raced this save; there is nothing left to save.
                    Logger.Debug(e, "Prompt queue save debounce raced with disposal");
                }
            },
            CancellationToken.None
        ).SafeFireAndForget();
    }

    private async Task SaveAsync()
    {
        // Snapshot on the dispatcher thread: Items is dispatcher-owned, while the
        // JSON serialization and file write below are safe on any thread.
        var snapshot = await Dispatcher
            .UIThread.InvokeAsync(() => Items.ToList())
            .GetTask()
            .ConfigureAwait(false);
        // The snapshot is serialized off the UI thread while the lock serializes file access.
        WriteSnapshot(snapshot);
    }

    private void WriteSnapshot(List<PromptQueueItem> snapshot)
    {
        lock (saveLock)
        {
            try
            {
                var file = QueueFile;
                // Creates the library directory when it does not exist yet.
                file.Directory?.Create();

                var json = JsonSerializer.Serialize(snapshot, SerializerOptions);
                // Writing to a sibling temp file and then moving it over the target replaces the
                // queue file in one step instead of leaving a partly written file.
                var temp = file + ".tmp";
                File.WriteAllText(temp, json);
                File.Move(temp, file, overwrite: true);
            }
            catch (Exception ex)
            {
                // A failed write is only logged; the queue in memory stays unchanged.
                Logger.Warn(ex, "Failed to save prompt queue");
            }
        }
    }

    public void Dispose()
    {
        // Shut the debounce down before the queue is released, so a pending
        // save cannot fire after the service is gone.
        var pending = Interlocked.Exchange(ref delayedSaveCts, null);
        try
        {
            pending?.Cancel();
        }
        catch (ObjectDisposedException) { }

        // Write the latest state out before the service goes away — but only if
        // a change actually landed since the last write.
        if (savePending && settingsManager.IsLibraryDirSet)
        {
            savePending = false;
            try
            {
                // Reads Items directly on the UI thread, and otherwise blocks on Dispatcher.Invoke
                // so the list is still read on its owning thread.
                var snapshot = Dispatcher.UIThread.CheckAccess()
                    ? Items.ToList()
                    : Dispatcher.UIThread.Invoke(() => Items.ToList());
                WriteSnapshot(snapshot);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to flush prompt queue on shutdown");
            }
        }

        GC.SuppressFinalize(this);
    }
}
