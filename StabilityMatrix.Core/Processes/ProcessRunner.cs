using System.Diagnostics;
using System.Text;

namespace StabilityMatrix.Core.Processes;

public record ProcessResult(int ExitCode, string Output)
{
    public bool IsSuccess => ExitCode == 0;

    /// <summary>
    /// Throws with the process's output when it failed.
    /// </summary>
    public ProcessResult EnsureSuccess(string what) =>
        IsSuccess ? this : throw new ProcessException($"{what} failed (exit code {ExitCode}): {Output.Trim()}");
}

public class ProcessException(string message) : Exception(message);

/// <summary>
/// Runs outside programs (git, python, pip), their output (stdout and stderr) line by line.
/// </summary>
public static class ProcessRunner
{
    /// <summary>
    /// Starts the program; each line it writes goes to onOutput, the exit code to onExit. Its input
    /// stays open for the caller (Process.StandardInput).
    /// </summary>
    public static Process Start(
        string fileName,
        IEnumerable<string> arguments,
        string? workingDirectory = null,
        Action<string>? onOutput = null,
        Action<int>? onExit = null,
        IReadOnlyDictionary<string, string>? environment = null
    )
    {
        var info = new ProcessStartInfo(fileName)
        {
            WorkingDirectory = workingDirectory ?? "",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            UseShellExecute = false,
        };
        foreach (var argument in arguments)
            info.ArgumentList.Add(argument);
        foreach (var (key, value) in environment ?? new Dictionary<string, string>())
            info.Environment[key] = value;

        var process = new Process { StartInfo = info, EnableRaisingEvents = true };
        process.OutputDataReceived += (_, e) => { if (e.Data is not null) onOutput?.Invoke(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data is not null) onOutput?.Invoke(e.Data); };
        process.Exited += (_, _) =>
        {
            process.WaitForExit(); // the output events have all arrived
            onExit?.Invoke(process.ExitCode);
        };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    /// <summary>
    /// Runs the program to its end; cancelling kills it and its children.
    /// </summary>
    public static async Task<ProcessResult> RunAsync(
        string fileName,
        IEnumerable<string> arguments,
        string? workingDirectory = null,
        Action<string>? onOutput = null,
        IReadOnlyDictionary<string, string>? environment = null,
        CancellationToken cancellationToken = default
    )
    {
        var output = new StringBuilder();
        using var process = Start(
            fileName,
            arguments,
            workingDirectory,
            line =>
            {
                lock (output)
                    output.AppendLine(line);
                onOutput?.Invoke(line);
            },
            environment: environment
        );
        process.StandardInput.Close();
        try
        {
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            process.Kill(true);
            throw;
        }
        lock (output)
            return new ProcessResult(process.ExitCode, output.ToString());
    }
}
