using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Core.Models.Progress;

namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// A progress item that can be paused, resumed and cancelled.
/// </summary>
public abstract partial class PausableProgressItemViewModelBase : ProgressItemViewModel
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWorking), nameof(IsPaused), nameof(CanCancel))]
    private ProgressState state;

    public bool IsWorking => State == ProgressState.Working;

    public bool IsPaused => State == ProgressState.Paused;

    /// <summary>
    /// Only these three states can be cancelled; any other state counts as finished.
    /// </summary>
    public bool CanCancel => State is ProgressState.Inactive or ProgressState.Working or ProgressState.Paused;

    /// <summary>
    /// Completion follows the state, so a finished item can be cleared from the list.
    /// </summary>
    partial void OnStateChanged(ProgressState value) => IsCompleted = !CanCancel;

    [RelayCommand]
    protected abstract void Pause();

    [RelayCommand]
    protected abstract void Resume();

    [RelayCommand]
    protected abstract void Cancel();
}
