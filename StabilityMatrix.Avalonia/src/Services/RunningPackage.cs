using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// An installed package's running process (started by RunningPackageService): its output as it comes,
/// the web address it reports, questions it asks, its input and its end.
/// </summary>
public partial class RunningPackage(InstalledPackage installedPackage, Process process)
{
    public InstalledPackage InstalledPackage { get; } = installedPackage;

    public Process Process { get; } = process;

    /// <summary>
    /// The address of the package's web page, once it has printed it.
    /// </summary>
    public string? WebUrl { get; private set; }

    /// <summary>
    /// Output of the process (stdout and stderr) as it is read, raised on a background thread.
    /// </summary>
    public event EventHandler<string>? OutputReceived;

    public event EventHandler<string>? WebUrlFound;

    /// <summary>
    /// The process asks a yes/no question and waits for the answer.
    /// </summary>
    public event EventHandler? ConfirmInputRequested;

    /// <summary>
    /// The process has ended and all of its output was read; the argument is its exit code.
    /// </summary>
    public event EventHandler<int>? Exited;

    [GeneratedRegex(@"https?://(?:localhost|127\.0\.0\.1|0\.0\.0\.0|\[::1?\])(?::\d+)?[^\s'""<>]*")]
    private static partial Regex WebUrlRegex();

    [GeneratedRegex(@"[\[(]y/n[\])]", RegexOptions.IgnoreCase)]
    private static partial Regex ConfirmRegex();

    /// <summary>
    /// Starts reading the output (the process waits for it once its pipes are full): subscribe first.
    /// </summary>
    public void StartReading() =>
        Task.WhenAll(Read(Process.StandardOutput), Read(Process.StandardError))
            .ContinueWith(async _ =>
            {
                await Process.WaitForExitAsync();
                Exited?.Invoke(this, Process.ExitCode);
            });

    private async Task Read(StreamReader reader)
    {
        var buffer = new char[4096];
        var line = new StringBuilder();
        int read;
        while ((read = await reader.ReadAsync(buffer)) > 0)
        {
            var text = new string(buffer, 0, read);
            OutputReceived?.Invoke(this, text);
            foreach (var c in text)
            {
                if (c is not ('\n' or '\r'))
                {
                    line.Append(c);
                    continue;
                }
                FindWebUrl(line.ToString());
                line.Clear();
            }
            if (ConfirmRegex().IsMatch(line.ToString()))
                ConfirmInputRequested?.Invoke(this, EventArgs.Empty);
        }
        FindWebUrl(line.ToString());
    }

    private void FindWebUrl(string line)
    {
        if (WebUrl is not null || WebUrlRegex().Match(line) is not { Success: true } match)
            return;
        WebUrl = match.Value.TrimEnd('.', ',', ')').Replace("0.0.0.0", "127.0.0.1");
        WebUrlFound?.Invoke(this, WebUrl);
    }

    /// <summary>
    /// Writes a line to the process's input.
    /// </summary>
    public async Task SendInput(string text)
    {
        await Process.StandardInput.WriteLineAsync(text);
        await Process.StandardInput.FlushAsync();
    }

    /// <summary>
    /// Ends the process and the processes it started.
    /// </summary>
    public void Stop()
    {
        try
        {
            Process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException)
        {
            // It had ended already.
        }
    }
}
