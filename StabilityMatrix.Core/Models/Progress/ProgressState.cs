/*
 * The states a task's progress can be in: inactive, working, paused, or one of three ways of
 * ending.
 */
namespace StabilityMatrix.Core.Models.Progress;

public enum ProgressState
{
    Inactive,
    Working,
    Paused,
    Success,
    Failed,
    Cancelled,
}
