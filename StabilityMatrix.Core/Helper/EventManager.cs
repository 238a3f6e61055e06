namespace StabilityMatrix.Core.Helper;

/// <summary>
/// Program-wide events that a view listens to and a view model raises.
/// </summary>
public class EventManager
{
    public static EventManager Instance { get; } = new();

    /// <summary>
    /// The launch page's console should show its last lines.
    /// </summary>
    public event EventHandler? ScrollToBottomRequested;

    public void OnScrollToBottomRequested() => ScrollToBottomRequested?.Invoke(this, EventArgs.Empty);
}
