using System.Collections.Concurrent;
using System.Diagnostics;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Starts installed packages: the package's launch command run by the Python of its environment
/// (the venv in its folder), with its saved launch options as arguments.
/// </summary>
public class RunningPackageService
{
    private readonly IPackageFactory packageFactory;

    private readonly ConcurrentDictionary<Guid, RunningPackage> runningPackages = new();

    public RunningPackageService(IPackageFactory packageFactory)
    {
        this.packageFactory = packageFactory;
        // The packages' servers end with the program.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            foreach (var package in runningPackages.Values)
                package.Stop();
        };
    }

    /// <summary>
    /// Starts the package, with the extra launch command instead of its launch command when one is given;
    /// the caller subscribes to its events, then calls StartReading.
    /// </summary>
    public RunningPackage StartPackage(InstalledPackage installedPackage, string? command = null)
    {
        if (runningPackages.ContainsKey(installedPackage.Id))
            throw new InvalidOperationException($"{installedPackage.DisplayName} is running already");
        var basePackage =
            packageFactory.FindPackageByName(installedPackage.PackageName)
            ?? throw new InvalidOperationException($"Unknown package {installedPackage.PackageName}");
        var venv = new PyVenvRunner(Path.Combine(installedPackage.FullPath, "venv"));
        var startInfo = new ProcessStartInfo(venv.PythonPath)
        {
            WorkingDirectory = installedPackage.FullPath,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        startInfo.Environment["PYTHONUNBUFFERED"] = "1";
        startInfo.Environment["VIRTUAL_ENV"] = venv.RootPath;
        startInfo.ArgumentList.Add(command ?? basePackage.LaunchCommand);
        foreach (var argument in LaunchOptionsViewModel.ToArguments(
            LaunchOptionsViewModel.GetLaunchArgs(basePackage.LaunchOptions, installedPackage.LaunchArgs)))
            startInfo.ArgumentList.Add(argument);

        var package = new RunningPackage(installedPackage, Process.Start(startInfo)!);
        runningPackages[installedPackage.Id] = package;
        package.Exited += (_, _) => runningPackages.TryRemove(installedPackage.Id, out _);
        return package;
    }
}
