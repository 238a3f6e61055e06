using Avalonia;
using Avalonia.Headless;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Core.Services;

[assembly: AvaloniaTestApplication(typeof(StabilityMatrix.Tests.TestApp))]
// One test class at a time: the tests share the program's services and its data folder, which some set.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StabilityMatrix.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        // Each test run keeps its data folder apart from the real one.
        Environment.SetEnvironmentVariable(
            SettingsManager.DataDirVariable,
            Path.Combine(Path.GetTempPath(), "sm-tests-" + Guid.NewGuid().ToString("N"))
        );
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

public static class Wait
{
    /// <summary>
    /// Waits until the condition holds, running the step between looks; bound by time, not by count,
    /// since under load the stand-ins' first answers take seconds.
    /// </summary>
    public static async Task Until(Func<bool> condition, Action? step = null)
    {
        var waited = System.Diagnostics.Stopwatch.StartNew();
        while (waited.Elapsed < TimeSpan.FromSeconds(60) && !condition())
        {
            step?.Invoke();
            await Task.Delay(10);
        }
        Assert.True(condition());
    }

    public static Task Until(Func<bool> condition, global::Avalonia.Controls.Window window) => Until(condition, window.UpdateLayout);
}
