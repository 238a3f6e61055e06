namespace StabilityMatrix.Core.Models.Progress;

/// <summary>
/// A snapshot of a task's progress: Current of Total units, and what the task is doing. A Total of
/// zero or less means the length is unknown.
/// </summary>
public record ProgressReport(long Current, long Total, string? Message = null)
{
    public bool IsIndeterminate => Total <= 0;

    /// <summary>
    /// Whole percent done, 0 to 100 (0 while indeterminate).
    /// </summary>
    public double Percentage => IsIndeterminate ? 0 : Math.Floor(100d * Math.Min(Current, Total) / Total);
}
