using CommunityToolkit.Mvvm.Input;

namespace StabilityMatrix.Avalonia.Helpers;

public static class IOCommands
{
    /// <summary>
    /// Opens the URL given as the parameter in the system's browser, through the main window's
    /// launcher (which reports failure rather than throwing where no browser is set up).
    /// </summary>
    public static RelayCommand<string?> OpenUrlCommand { get; } =
        new(
            url =>
                App.MainWindow?.Launcher.LaunchUriAsync(new Uri(url!)),
            url => !string.IsNullOrEmpty(url)
        );
}
