using System.Collections.ObjectModel;
using System.ComponentModel;
using StabilityMatrix.Avalonia.Models.Inference;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Inference projects queued to run one after the other against the connected server, saved in the
/// data folder.
/// </summary>
public interface IPromptQueueService : INotifyPropertyChanged, IDisposable
{
    ObservableCollection<PromptQueueItem> Items { get; }

    bool IsProcessing { get; }

    bool IsStopRequested { get; }

    PromptQueueItem? CurrentItem { get; }

    void Enqueue(PromptQueueItem item);

    void Remove(PromptQueueItem item);

    void Requeue(PromptQueueItem item);

    void RequeueAllFinished();

    void MoveUp(PromptQueueItem item);

    void MoveDown(PromptQueueItem item);

    void ClearFinished();

    void ClearPending();

    void StartProcessing();

    void StopProcessing();

    void CancelCurrent();
}
