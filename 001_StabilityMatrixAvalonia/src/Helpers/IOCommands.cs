using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;

namespace StabilityMatrix.Avalonia.Helpers;

public static class IOCommands
{
    /// <summary>
    /// Opens the URL given as the parameter in the system's browser.
    /// </summary>
    public static RelayCommand<string?> OpenUrlCommand { get; } =
        new(url => Process.Start(new ProcessStartInfo(url!) { UseShellExecute = true }), url => !string.IsNullOrEmpty(url));
}
