using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models.Progress;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The state of a check that a <see cref="Controls.RefreshBadge"/> shows: working, passed or failed.
/// </summary>
public partial class RefreshBadgeViewModel : ViewModelBase
{
    /// <summary>
    /// The check; true when it passes.
    /// </summary>
    public Func<Task<bool>>? RefreshFunc { get; init; }

    public string WorkingToolTipText { get; init; } = "Checking...";

    public string SuccessToolTipText { get; init; } = "Passed";

    public string FailToolTipText { get; init; } = "Failed";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWorking), nameof(IsSuccess), nameof(IsFailed), nameof(CurrentToolTip))]
    private ProgressState state;

    public bool IsWorking => State == ProgressState.Working;

    public bool IsSuccess => State == ProgressState.Success;

    public bool IsFailed => State == ProgressState.Failed;

    /// <summary>
    /// Any state other than these three has no tooltip.
    /// </summary>
    public string? CurrentToolTip =>
        State switch
        {
            ProgressState.Working => WorkingToolTipText,
            ProgressState.Success => SuccessToolTipText,
            ProgressState.Failed => FailToolTipText,
            _ => null,
        };

    /// <summary>
    /// A second click while a check runs starts another check; whichever finishes last sets State.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task Refresh()
    {
        // Without a check, the state stays as it is.
        if (RefreshFunc is null)
            return;
        // Set first, so the badge shows its working look while the check awaits.
        State = ProgressState.Working;
        try
        {
            State = await RefreshFunc() ? ProgressState.Success : ProgressState.Failed;
        }
        catch (Exception)
        {
            // Any exception counts as a failed check and goes no further.
            State = ProgressState.Failed;
        }
    }
}
