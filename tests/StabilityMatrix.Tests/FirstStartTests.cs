using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

/// <summary>
/// The first start in a new data folder: the one-click install and the recommended models, over the stand-in sites.
/// </summary>
public class FirstStartTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// The singletons added after ConfigureServices take over its own registrations, because the
    /// container resolves the last registration of a type. A GUID in the folder name keeps each
    /// run's library apart.
    /// </summary>
    private IServiceProvider NewStart(out DirectoryPath libraryDir)
    {
        var settings = new SettingsManager();
        settings.SetLibraryDir(libraryDir = new DirectoryPath(Path.Combine(Path.GetTempPath(), "sm-first-" + Guid.NewGuid().ToString("N"))));
        var services = App.ConfigureServices();
        services.AddSingleton<ISettingsManager>(settings);
        services.AddSingleton(new GithubApiClient(new HttpClient(), fixture.Client.BaseUrl));
        services.AddSingleton(new CivitApiClient(new HttpClient(), fixture.Client.BaseUrl));
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Returns the first match of the type anywhere in the window's visual tree, or default when
    /// none is shown yet.
    /// </summary>
    private static T? Shown<T>(Window window) => window.GetVisualDescendants().OfType<T>().FirstOrDefault();

    /// <summary>
    /// A new SettingsManager over the same folder reads the saved settings, not the in-memory copy
    /// held by the running flow.
    /// </summary>
    private static List<InstalledPackage> SavedPackages(DirectoryPath libraryDir)
    {
        var fresh = new SettingsManager();
        fresh.SetLibraryDir(libraryDir);
        return fresh.Settings.InstalledPackages;
    }

    [AvaloniaFact]
    public async Task EmptyDataFolder_InstallsTheChosenPackage_ThenDownloadsTheTickedRecommendedModel()
    {
        var services = NewStart(out var libraryDir);
        var window = new Window { Width = 1280, Height = 900 };
        window.Show();
        // The returned task is the whole first-start flow. The test keeps it and waits on it after
        // the last dialog.
        var flow = App.OfferFirstPackage(services, window);

        await Until(() => Shown<NewOneClickInstallDialog>(window) is not null, window);
        Dispatcher.UIThread.RunJobs(); // a user clicks once the dialog and its ComfyUI tip are placed, not before
        var chooser = Shown<NewOneClickInstallDialog>(window)!;
        var texts = chooser.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Hello WebUI", texts);
        Assert.Contains("Simple", texts); // its difficulty badge, not the catch-all's "Expert"
        Assert.DoesNotContain("Expert", texts);
        // Picks the first package card, found by its BasePackage command parameter, and runs its
        // command as a click would.
        var card = chooser.GetVisualDescendants().OfType<Button>().First(b => b.CommandParameter is BasePackage);
        card.Command!.Execute(card.CommandParameter);

        // The installer dialog runs the install steps; the recommended models follow once it is installed.
        await Until(() => Shown<RecommendedModelsDialog>(window) is not null, window);
        var record = Assert.Single(SavedPackages(libraryDir));
        Assert.Equal(("hello-webui", "v1.1.0"), (record.PackageName, record.Version.InstalledReleaseVersion));
        // The virtual environment's python is expected under venv/bin.
        Assert.True(File.Exists(Path.Combine(record.FullPath, "venv", "bin", "python")));

        var models = (RecommendedModelsViewModel)Shown<RecommendedModelsDialog>(window)!.DataContext!;
        await Until(() => models.RecommendedModels.Count == 2, window);
        models.RecommendedModels.Single(m => m.CivitModel.Name == "Sample Style LoRA").ToggleSelectedCommand.Execute(null);
        // Raising the click event, rather than calling a command, runs whatever handler the
        // Download button has, as a user click would.
        window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Resources.Action_Download)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // WaitAsync throws a TimeoutException after one minute, so a stuck flow fails the test
        // instead of hanging it.
        await flow.WaitAsync(TimeSpan.FromMinutes(1));

        var lora = Path.Combine(libraryDir, "Models", "Lora", "sampleStyleLora.safetensors");
        await Until(() => File.Exists(ConnectedModelInfo.PathBeside(lora)), window);
        Assert.Equal(4202, ConnectedModelInfo.ReadBeside(lora)!.ModelId);
        // Only the ticked LoRA is downloaded. GetFiles would throw if Models/StableDiffusion did
        // not exist, so this also requires that folder to have been created.
        Assert.Empty(Directory.GetFiles(Path.Combine(libraryDir, "Models", "StableDiffusion"), "*.safetensors"));
        window.Close();
    }

    [AvaloniaFact]
    public async Task SkipSetup_InstallsNothing_AndIsNotOfferedAgain()
    {
        var services = NewStart(out var libraryDir);
        var window = new Window { Width = 1280, Height = 900 };
        window.Show();
        var flow = App.OfferFirstPackage(services, window);

        await Until(() => Shown<NewOneClickInstallDialog>(window) is not null, window);
        Dispatcher.UIThread.RunJobs(); // a user clicks once the dialog and its ComfyUI tip are placed, not before
        var skip = window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Resources.Label_SkipSetup));
        skip.Command!.Execute(null);
        await flow.WaitAsync(TimeSpan.FromMinutes(1));

        Assert.Empty(SavedPackages(libraryDir));
        // Skipping must not even create the Packages folder.
        Assert.False(Directory.Exists(Path.Combine(libraryDir, "Packages")));
        await App.OfferFirstPackage(services, window); // returns at once: the folder is set up
        Assert.Null(Shown<NewOneClickInstallDialog>(window));
        window.Close();
    }
}
