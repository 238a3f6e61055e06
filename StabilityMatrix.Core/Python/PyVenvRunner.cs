using System.Diagnostics;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Processes;

namespace StabilityMatrix.Core.Python;

/// <summary>
/// A Python virtual environment (a package's "venv" folder), made with the machine's python3.
/// </summary>
public class PyVenvRunner(DirectoryPath rootPath)
{
    /// <summary>
    /// The machine's Python that environments are made with.
    /// </summary>
    public static string BasePython => OperatingSystem.IsWindows() ? "python" : "python3";

    public DirectoryPath RootPath { get; } = rootPath;

    public FilePath PythonPath =>
        OperatingSystem.IsWindows() ? RootPath.JoinFile("Scripts", "python.exe") : RootPath.JoinFile("bin", "python");

    public bool Exists() => PythonPath.Exists;

    /// <summary>
    /// pip quiet about its own updates, Python unbuffered so output streams as it is written.
    /// </summary>
    private static readonly Dictionary<string, string> Environment =
        new() { ["PIP_DISABLE_PIP_VERSION_CHECK"] = "1", ["PYTHONUNBUFFERED"] = "1" };

    /// <summary>
    /// Creates the environment (python3 -m venv); an existing one is kept.
    /// </summary>
    public async Task Setup(Action<string>? onOutput = null, CancellationToken cancellationToken = default)
    {
        if (Exists())
            return;
        (await ProcessRunner.RunAsync(BasePython, ["-m", "venv", RootPath], null, onOutput, null, cancellationToken).ConfigureAwait(false))
            .EnsureSuccess("Creating the Python environment");
    }

    /// <summary>
    /// Runs the environment's Python with the arguments to its end.
    /// </summary>
    public Task<ProcessResult> Run(
        IEnumerable<string> arguments,
        string? workingDirectory = null,
        Action<string>? onOutput = null,
        CancellationToken cancellationToken = default
    ) => ProcessRunner.RunAsync(PythonPath, arguments, workingDirectory, onOutput, Environment, cancellationToken);

    /// <summary>
    /// pip install with the arguments; throws when pip fails.
    /// </summary>
    public async Task PipInstall(
        IEnumerable<string> arguments,
        string? workingDirectory = null,
        Action<string>? onOutput = null,
        CancellationToken cancellationToken = default
    ) =>
        (await Run(["-m", "pip", "install", .. arguments], workingDirectory, onOutput, cancellationToken).ConfigureAwait(false))
            .EnsureSuccess("pip install");

    /// <summary>
    /// Starts the environment's Python (e.g. a package's launch script) and returns at once; output
    /// streams to onOutput, the exit code to onExit, and the input stays open.
    /// </summary>
    public Process RunDetached(
        IEnumerable<string> arguments,
        string? workingDirectory,
        Action<string>? onOutput,
        Action<int>? onExit = null
    ) => ProcessRunner.Start(PythonPath, arguments, workingDirectory, onOutput, onExit, Environment);

    /// <summary>
    /// The machine's Python that environments are made with, as the Python version choices show it.
    /// </summary>
    public static async Task<UvPythonInfo?> GetBasePythonInfo()
    {
        try
        {
            var result = await ProcessRunner.RunAsync(BasePython, ["-c", "import sys, platform; print(platform.python_version()); print(sys.executable)"]).ConfigureAwait(false);
            var lines = result.Output.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            return result.IsSuccess && lines.Length >= 2 ? new UvPythonInfo(lines[0], lines[1], true) : null;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null; // no Python on the machine
        }
    }
}
