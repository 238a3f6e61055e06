using System.Diagnostics;

namespace StabilityMatrix.Core.Processes;

public static class ProcessRunner
{
    /// <summary>
    /// Opens a web address in the browser, or a file in the program the system opens it with.
    /// </summary>
    public static void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
}
