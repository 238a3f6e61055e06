/*
 * Exercises the Python environment dialog and the pip override editor against packages kept in
 * their own temporary library folders. The first test installs the sample with a pip override and
 * opens PythonPackagesDialog in a headless window. It then drives PythonPackagesViewModel through
 * listing, installing a wheel, changing its version with the dialog's buttons and uninstalling.
 * The second test edits override rows and saves them with an installed-package record. It reads
 * them back from disk and feeds them to PipPackageSpecifier.ApplyOverrides.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Python;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// The Python environment dialogs of a sample package installed from the GitHub stand-in, with
/// wheels from the PyPI stand-in.
/// </summary>
public class PythonPackagesTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// Polls every 10 ms for at most 3000 rounds, about 30 s plus layout time, updating the
    /// window's layout each round so bound controls catch up; the final assert makes a timeout fail
    /// the test.
    /// </summary>
    private static async Task Until(Func<bool> condition, Window window)
    {
        for (var i = 0; i < 3000 && !condition(); i++)
        {
            await Task.Delay(10);
            window.UpdateLayout();
        }
        Assert.True(condition());
    }

    /// <summary>
    /// A PyPI client aimed at the fixture's base URL, new on each use.
    /// </summary>
    private PyPiApiClient PyPi => new(new HttpClient(), fixture.Client.BaseUrl);

    /// <summary>
    /// Each call gets its own library folder under temp, so installs here stay apart from the app's
    /// data folder.
    /// </summary>
    private static SettingsManager NewSettingsManager()
    {
        var settingsManager = new SettingsManager();
        settingsManager.SetLibraryDir(Path.Combine(Path.GetTempPath(), "sm-python-" + Guid.NewGuid().ToString("N")));
        return settingsManager;
    }

    [AvaloniaFact]
    public async Task Environment_ListsPackages_InstallsASampleWheel_ChangesItsVersion_UninstallsIt()
    {
        // The sample package, installed with a pip override that adds a wheel of the PyPI stand-in.
        var github = new GithubApiClient(new HttpClient(), fixture.Client.BaseUrl);
        // The installer is built with this test's own settings manager, not the one in
        // App.Services.
        var installed = await new PackageInstaller(NewSettingsManager(), PyPi).Install(
            new PackageFactory(github).FindPackageByName("hello-webui")!,
            "Sample",
            new InstalledPackageVersion { InstalledBranch = "dev" },
            pipOverrides: [new PipPackageSpecifierOverride { Name = "sm-sample-colors", Constraint = "==", Version = "2.0.0" }],
            cancellationToken: TestContext.Current.CancellationToken
        );
        // Built by hand; VenvPath points at the venv folder the install created.
        var viewModel = new PythonPackagesViewModel(PyPi, App.Services.GetRequiredService<INotificationService>())
        {
            VenvPath = new DirectoryPath(installed.FullPath).JoinDir("venv"),
        };
        var window = new Window { Width = 1000, Height = 700, Content = new PythonPackagesDialog { DataContext = viewModel } };
        window.Show(); // loading the view lists the environment

        // pip's appearance in the list marks the listing as loaded.
        await Until(() => viewModel.FilteredAvailablePackages.Any(i => i.Package.PackageName == "pip"), window);
        // The override pinned sm-sample-colors to 2.0.0, and the environment lists that name and
        // version.
        Assert.Contains(viewModel.FilteredAvailablePackages, i => i.Package == new PipPackageInfo("sm-sample-colors", "2.0.0"));
        // Installs by requirement string; the item is then found in the list with that version.
        await viewModel.InstallPackage("sm-sample-greeting==1.0.0");

        var item = Assert.Single(viewModel.FilteredAvailablePackages, i => i.Package.PackageName == "sm-sample-greeting");
        Assert.Equal("1.0.0", item.Package.Version);
        viewModel.SelectedItem = item;
        // Selecting the item starts loading its details, which the test waits for.
        await Until(() => item.Details is not null, window);
        Assert.Equal("Says hello in a few languages.", item.Details!.Summary);
        Assert.Equal("Sample Author", item.Details.Author);
        Assert.Equal("MIT", item.Details.License);
        Assert.Equal(new Uri("https://example.org/sm-sample-greeting"), item.Details.ProjectUrl);
        // Versions are listed newest first, which makes 1.1.0 an upgrade from 1.0.0 and then 0.9.0
        // a downgrade from 1.1.0.
        Assert.Equal(["1.1.0", "1.0.0", "0.9.0"], item.AvailableVersions);

        // Upgrade, then downgrade the package listed anew, each through its button in the same dialog.
        foreach (var (version, tip) in new[] { ("1.1.0", Resources.Action_Upgrade), ("0.9.0", Resources.Action_Downgrade) })
        {
            // Each round first waits for the selected item's details to load and for loading to
            // stop, since the previous change relists the package.
            await Until(() => viewModel.SelectedItem is { Details: not null, IsLoading: false }, window);
            viewModel.SelectedItem!.SelectedVersion = version;
            window.UpdateLayout();
            // Buttons are found by their localized tooltip, among visible ones only; exactly one
            // must match.
            var button = window.GetVisualDescendants().OfType<Button>().Single(b => b.IsEffectivelyVisible && ToolTip.GetTip(b) as string == tip);
            Assert.True(button.IsEffectivelyEnabled, tip);
            // The click is real pointer input at the button's centre, converted to window
            // coordinates, so the button's enabled state and handlers take part.
            var center = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value;
            window.MouseDown(center, MouseButton.Left);
            window.MouseUp(center, MouseButton.Left);
            // Done when loading has stopped and the selected item shows the new version.
            await Until(() => !viewModel.IsLoading && viewModel.SelectedItem?.Package.Version == version, window);
        }

        // The filter ignores case: "GREET" matches sm-sample-greeting and nothing else.
        viewModel.SearchQuery = "GREET";
        Assert.Single(viewModel.FilteredAvailablePackages);
        // Uninstalls the selected item, leaving nothing that matches the filter.
        await viewModel.UninstallSelectedPackageCommand.ExecuteAsync(null);
        Assert.Empty(viewModel.FilteredAvailablePackages);
        // Clearing the query shows the full list again.
        viewModel.SearchQuery = null;
        Assert.Contains(viewModel.FilteredAvailablePackages, i => i.Package.PackageName == "pip");
        window.Close();
    }

    [Fact]
    public void PipOverrides_EditedRowsAreSavedWithThePackage_AndReplaceOrDropRequirementsInPipsArguments()
    {
        var settingsManager = NewSettingsManager();
        var package = new InstalledPackage { DisplayName = "Sample", PackageName = "hello-webui" };
        // The record is saved first, so the later Transaction writes its overrides to disk.
        settingsManager.Transaction(s => s.InstalledPackages.Add(package));
        var viewModel = new PythonPackageSpecifiersViewModel();
        viewModel.LoadSpecifiers(package.PipOverrides);

        viewModel.AddPackageSpecifierCommand.Execute(null);
        // The name has capitals, an underscore and a dot, yet it replaces "sm_sample_greeting<1"
        // below, so names match after case and separators are normalised.
        viewModel.PackageSpecifierOverrides[0].PackageName = "SM_Sample.Greeting";
        viewModel.PackageSpecifierOverrides[0].Version = "1.0.0";
        viewModel.AddPackageSpecifierCommand.Execute(null);
        // A Remove row drops the torch requirement, including its trailing # comment.
        viewModel.PackageSpecifierOverrides[1].Action = PipPackageSpecifierOverrideAction.Remove;
        viewModel.PackageSpecifierOverrides[1].PackageName = "torch";
        viewModel.AddPackageSpecifierCommand.Execute(null); // a row left without a name is not saved
        viewModel.AddPackageSpecifierCommand.Execute(null);
        // Removing one of the four rows leaves three.
        viewModel.RemovePackageSpecifierCommand.Execute(3);
        Assert.Equal(3, viewModel.PackageSpecifierOverrides.Count);
        // GetSpecifiers turns the rows into the list stored on the record, and the Transaction
        // saves it.
        settingsManager.Transaction(_ => package.PipOverrides = viewModel.GetSpecifiers());

        // Read back through a new manager to check what reached the settings file.
        var saved = new SettingsManager();
        saved.SetLibraryDir(settingsManager.LibraryDir);
        var overrides = Assert.Single(saved.Settings.InstalledPackages).PipOverrides;
        // The extra-index option is split into flag and URL, torch is dropped, numpy is kept as
        // is, and the greeting requirement becomes the override's exact pin; the unnamed row
        // changes nothing.
        Assert.Equal(
            ["--extra-index-url", "https://example.org/simple", "numpy>=1.26", "SM_Sample.Greeting==1.0.0"],
            PipPackageSpecifier.ApplyOverrides(
                ["--extra-index-url https://example.org/simple", "torch==2.1.0 # GPU", "numpy>=1.26", "sm_sample_greeting<1"],
                overrides
            )
        );
    }
}
