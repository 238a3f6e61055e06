using Avalonia;
using Avalonia.Headless;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Core.Services;

[assembly: AvaloniaTestApplication(typeof(StabilityMatrix.Tests.TestApp))]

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
