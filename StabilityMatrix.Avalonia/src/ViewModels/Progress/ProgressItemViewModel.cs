using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models.Progress;

namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// A piece of background work on the progress page. Reports may come from any thread; they reach
/// Progress on the UI thread.
/// </summary>
public partial class ProgressItemViewModel : ViewModelBase, IProgress<ProgressReport>
{
    [ObservableProperty]
    private string title = "";

    [ObservableProperty]
    private ProgressReport progress = new(0, 0);

    /// <summary>
    /// Finished, one way or another: "Clear Finished" removes the item.
    /// </summary>
    [ObservableProperty]
    private bool isCompleted;

    public void Report(ProgressReport value) => Dispatcher.UIThread.Post(() => Progress = value);
}
