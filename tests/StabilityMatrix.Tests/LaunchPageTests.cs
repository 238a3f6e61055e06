/*
 * Drives the launch page against a sample package installed through a GithubApiClient pointed at
 * the fixture's server. The tests launch from a package card, from the page with options set in
 * the options dialog, and with an extra script. They check console output, the web URL, input sent
 * to the process, and stopping. Install is shared through a static task, so the package is
 * installed once, and each call points the settings back at that package's library. Until pumps
 * the UI between checks and fails after about thirty seconds.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// The launch page with the sample package installed from the GitHub stand-in.
/// </summary>
public class LaunchPageTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// Static so every test instance awaits the same installation task.
    /// </summary>
    private static Task<InstalledPackage>? installed;

    // The sample package, installed once into the app's data folder; other tests point the app at
    // other data folders, so the one it is in is set again.
    private async Task<InstalledPackage> Install()
    {
        var settings = App.Services.GetRequiredService<ISettingsManager>();
        // ??= stores the task the first time, so later calls await the same installation instead
        // of starting another.
        var package = await (installed ??= new PackageInstaller(settings).Install(
            new PackageFactory(new GithubApiClient(new HttpClient(), fixture.Client.BaseUrl)).FindPackageByName("hello-webui")!,
            "Sample",
            new InstalledPackageVersion { InstalledReleaseVersion = "v1.1.0" }
        ));
        // If the current settings don't list the package, another test changed the library folder.
        // The package's FullPath is two folders below the library, so going up twice restores the
        // right one.
        if (settings.Settings.InstalledPackages.All(p => p.Id != package.Id))
            settings.SetLibraryDir(Path.GetDirectoryName(Path.GetDirectoryName(package.FullPath))!);
        // Returns the object the settings hold, so changes the tests make to it, such as
        // LaunchArgs, land where the page reads them.
        return settings.Settings.InstalledPackages.Single(p => p.Id == package.Id);
    }

    private static async Task Until(Window window, Func<bool> condition)
    {
        // Up to 3000 passes of 10 ms, about thirty seconds. Each pass runs queued UI jobs and
        // layout so bindings and the visual tree catch up. The final assert fails the test if the
        // condition never held.
        for (var i = 0; i < 3000 && !condition(); i++)
        {
            await Task.Delay(10);
            Dispatcher.UIThread.RunJobs();
            window.UpdateLayout();
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The view model comes from the app's services, so it is the same page instance the main
    /// window navigates to.
    /// </summary>
    private static (LaunchPageViewModel, Window) ShowPage()
    {
        var viewModel = App.Services.GetRequiredService<LaunchPageViewModel>();
        var window = new Window { Width = 1200, Height = 800, Content = new LaunchPageView { DataContext = viewModel } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (viewModel, window);
    }

    private static int FreePort()
    {
        // Port 0 makes the OS pick a free loopback port. The listener stops at once so the package
        // can bind that port later.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [AvaloniaFact]
    public async Task CardLaunch_OpensThePage_OutputReachesTheConsole_TheAddressShowsOpenWebUi_TypedInputReachesThePackage_StopEndsIt()
    {
        var package = await Install();
        package.LaunchArgs = [new LaunchOption { Name = "--port", Type = LaunchOptionType.Int, OptionValue = 0 }];
        var window = App.Services.GetRequiredService<MainWindow>();
        window.Show();
        var viewModel = App.Services.GetRequiredService<LaunchPageViewModel>();

        // The package manager's card launches it on the launch page.
        var card = App.Services.GetRequiredService<PackageCardViewModel>();
        card.Package = package;
        card.LaunchCommand.Execute(null);
        // Launching from the card switches the main window to the launch page and selects the same
        // package there.
        Assert.Same(viewModel, App.Services.GetRequiredService<MainWindowViewModel>().CurrentPage);
        Assert.Equal(package.Id, viewModel.SelectedPackage?.Id);
        var running = viewModel.RunningPackage!;
        await Until(window, () => viewModel.ShowWebUiButton);
        Assert.StartsWith("http://127.0.0.1:", running.WebUrl);
        Assert.Contains("Hello WebUI", await new HttpClient().GetStringAsync(running.WebUrl));
        // The console must show the package's own line announcing the same URL the page exposes.
        await Until(window, () => viewModel.Console.Document.Text.Contains($"Running on local URL: {running.WebUrl}"));

        // Opens the manual input box as the keyboard toggle would, then finds the box by its name.
        viewModel.ShowManualInputPrompt = true; // the keyboard toggle
        window.UpdateLayout();
        window.GetVisualDescendants().OfType<TextBox>().Single(b => b.Name == "ManualInputBox").Text = "hello there";
        var send = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Send");
        // Runs the Send button's command with its parameter, as a click would.
        send.Command!.Execute(send.CommandParameter);
        await Until(window, () => viewModel.Console.Document.Text.Contains("Received: hello there"));

        viewModel.Stop();
        await Until(window, () => viewModel.RunningPackage is null);
        // Stop must end the process itself, not only clear the page's state.
        Assert.True(running.Process.HasExited);
        Assert.False(viewModel.ShowWebUiButton);
    }

    [AvaloniaFact]
    public async Task OptionsSetInTheDialog_AreSaved_AndMakeTheCommandLineOfTheNextLaunch()
    {
        var package = await Install();
        package.LaunchArgs = [];
        var (viewModel, window) = ShowPage();
        // Picked before the dialog opens so the test can type it and later find it in the command
        // line and the URL.
        var port = FreePort();

        // The dialog as the gear opens it.
        var options = App.Services.GetRequiredService<LaunchOptionsViewModel>();
        options.Initialize(viewModel.SelectedPackage!, viewModel.SelectedBasePackage!);
        var shown = options.GetDialog().ShowAsync(window);
        await Until(window, () => window.GetVisualDescendants().OfType<LaunchOptionsDialog>().Any());
        var dialog = window.GetVisualDescendants().OfType<LaunchOptionsDialog>().Single();
        // All three options of the package are listed in this order before any filter is set.
        Assert.Equal(["Host", "Port", "Dark Theme"], options.FilteredOptions.Select(c => c.Name));
        // The dialog has exactly one number box (Port) and one checkbox (Dark Theme), so Single
        // finds each.
        dialog.GetVisualDescendants().OfType<FANumberBox>().Single().Value = port;
        dialog.GetVisualDescendants().OfType<CheckBox>().Single().IsChecked = true;
        options.SearchFilter = "dark";
        Assert.Equal("Dark Theme", Assert.Single(options.FilteredOptions).Name);
        options.OnPrimaryButtonClick();
        Assert.Equal(FAContentDialogResult.Primary, await shown);
        // Save writes to disk. A fresh SettingsManager over the same library rereads it, proving
        // the flag is not only held in memory.
        options.Save();

        var saved = new SettingsManager();
        saved.SetLibraryDir(App.Services.GetRequiredService<ISettingsManager>().LibraryDir);
        Assert.Contains(saved.Settings.InstalledPackages.Single(p => p.Id == package.Id).LaunchArgs, a => a is { Name: "--dark", OptionValue: true });

        viewModel.LaunchCommand.Execute(null);
        var running = viewModel.RunningPackage!;
        // The script comes first, then the options in their listed order. Host is absent because
        // it was never set, Port carries its value, and the flag has no value.
        Assert.Equal(["main.py", "--port", port.ToString(), "--dark"], running.Process.StartInfo.ArgumentList);
        await Until(window, () => viewModel.ShowWebUiButton);
        Assert.Equal($"http://127.0.0.1:{port}", running.WebUrl);
        // The dark background in the served page shows the flag reached the package.
        Assert.Contains("background:#222", await new HttpClient().GetStringAsync(running.WebUrl));
        viewModel.Stop();
        await Until(window, () => viewModel.RunningPackage is null);
        window.Close();
    }

    [AvaloniaFact]
    public async Task AnExtraLaunchCommandRuns_ItsYesNoQuestionShowsThePrompt_YesReachesIt_ProgressRewritesItsLine()
    {
        var package = await Install();
        // The script rewrites one line with carriage returns to show progress, then asks a y/n
        // question on stdin and prints the answer.
        File.WriteAllText(
            Path.Combine(package.FullPath, "ask.py"),
            "import sys\nfor i in (1, 50, 100): sys.stdout.write(f'\\rprogress {i}%')\nprint()\nprint('got', input('Continue? [y/n] '))\n"
        );
        var (viewModel, window) = ShowPage();

        // The command parameter names a script to run in place of the package's default launch.
        viewModel.LaunchCommand.Execute("ask.py");
        await Until(window, () => viewModel.ShowConfirmInputPrompt);
        // The Yes button appears once the confirm prompt is shown for the y/n question.
        var yes = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Yes");
        yes.Command!.Execute(yes.CommandParameter);
        await Until(window, () => viewModel.RunningPackage is null);

        // Answering and the process ending both hide the prompt again.
        Assert.False(viewModel.ShowConfirmInputPrompt);
        var lines = viewModel.Console.Document.Text.Split('\n');
        // After the console's first line, the three \r updates have collapsed into one "progress
        // 100%" line. The script's answer follows the prompt on the same line because the prompt
        // ends without a newline.
        Assert.Equal(["progress 100%", "Continue? [y/n] got y"], lines[1..3]);
        window.Close();
    }
}
