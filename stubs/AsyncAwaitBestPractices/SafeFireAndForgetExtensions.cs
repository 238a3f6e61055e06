// Stands in for AsyncAwaitBestPractices: Task.SafeFireAndForget.
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    // Runs the task without awaiting it; a fault goes to onException (or is dropped), never to the caller.
    public static async void SafeFireAndForget(this Task task, Action<Exception>? onException = null)
    {
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception e)
        {
            onException?.Invoke(e);
        }
    }
}
