/*
 * Drives package extension management end to end. Each test installs a new "hello-webui" sample
 * package at release v1.1.0 under a random name; the package factory's GitHub client points at the
 * fixture's base URL. The tests then work with the extensions listed in that server's index.
 * OpenBrowser shows PackageExtensionBrowserView in a headless window and waits until its lists are
 * ready. Select and Titles toggle and read items of the view model's search collections by title
 * for each of the three extension item types. The tests cover installing, updating, uninstalling,
 * saving and reinstalling extension packs, and finding the custom nodes a workflow file needs.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Models.Packages.Extensions;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// A package's extensions from the GitHub stand-in's sample index, installed into an installed sample package.
/// </summary>
public class PackageExtensionTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// Each access creates a new client and HttpClient aimed at the fixture's base URL.
    /// </summary>
    private GithubApiClient Github => new(new HttpClient(), fixture.Client.BaseUrl);

    private static ISettingsManager Settings => App.Services.GetRequiredService<ISettingsManager>();

    /// <summary>
    /// A new manager per access, built on that client and the app's settings manager.
    /// </summary>
    private PackageExtensionManager Manager => new(Github, Settings);

    /// <summary>
    /// The eight hex digits of a new Guid give each test's package its own name.
    /// </summary>
    private async Task<InstalledPackage> InstallSamplePackage() =>
        await App.Services.GetRequiredService<PackageInstaller>().Install(
            new PackageFactory(Github).FindPackageByName("hello-webui")!,
            "Sample " + Guid.NewGuid().ToString("N")[..8],
            new InstalledPackageVersion { InstalledReleaseVersion = "v1.1.0" }
        );

    private async Task<(PackageExtensionBrowserViewModel, Window)> OpenBrowser(InstalledPackage package)
    {
        // Manager is passed explicitly; the view model's other constructor arguments come from
        // App.Services.
        var viewModel = ActivatorUtilities.CreateInstance<PackageExtensionBrowserViewModel>(App.Services, Manager);
        viewModel.Package = package;
        var view = new PackageExtensionBrowserView { DataContext = viewModel };
        var window = new Window { Width = 1200, Height = 800, Content = view };
        window.Show(); // loading the view loads the lists
        await view.WaitForReady();
        return (viewModel, window);
    }

    /// <summary>
    /// ToggleIsSelectedCommand toggles selection, so naming an item that is already selected
    /// deselects it.
    /// </summary>
    private static void Select<T>(SearchCollection<T> collection, params string[] titles)
    {
        foreach (var item in collection.Items.Where(i => titles.Contains(Title(i.Item))))
            item.ToggleIsSelectedCommand.Execute(null);
    }

    /// <summary>
    /// Unknown item types give an empty title, which matches none of the titles the tests pass.
    /// </summary>
    private static string Title(object? item) =>
        item switch
        {
            PackageExtension e => e.Title,
            InstalledPackageExtension i => i.Definition.Title,
            SavedPackageExtension s => s.Extension.Title,
            _ => "",
        };

    private static string[] Titles<T>(SearchCollection<T> collection) => collection.Items.Select(i => Title(i.Item)).ToArray();

    [AvaloniaFact]
    public async Task InstallSelected_ClonesTwoFromTheIndex_ListedInstalledOnTheirCards_SearchFilters()
    {
        var package = await InstallSamplePackage();
        var (viewModel, window) = await OpenBrowser(package);
        // The index offers three extensions, listed in this order.
        Assert.Equal(["Hello Nodes", "Image Tools", "Prompt Tools"], Titles(viewModel.AvailableItemsSearchCollection));

        Select(viewModel.AvailableItemsSearchCollection, "Hello Nodes", "Image Tools");
        Assert.Equal(2, viewModel.AvailableItemsSelection.Count);
        await viewModel.InstallSelectedExtensionsCommand.ExecuteAsync(null);

        // Extensions are cloned into the package's custom_nodes folder, one folder per extension.
        var extensionsDir = Path.Combine(package.FullPath, "custom_nodes");
        Assert.True(File.Exists(Path.Combine(extensionsDir, "hello-nodes", "__init__.py")));
        Assert.True(File.Exists(Path.Combine(extensionsDir, "image-tools", "__init__.py")));
        Assert.Equal(["Hello Nodes", "Image Tools"], Titles(viewModel.InstalledItemsSearchCollection));
        // Installing with no version given leaves both at v1.1.0.
        Assert.All(viewModel.InstalledItemsSearchCollection.Items, i => Assert.Equal("v1.1.0", i.Item.Version));
        Assert.Equal(["Prompt Tools"], Titles(viewModel.AvailableItemsSearchCollection));
        // Installing clears the selection, and the installed entries leave the available list.
        Assert.Empty(viewModel.AvailableItemsSelection);

        ((TabControl)window.GetVisualDescendants().OfType<TabControl>().First()).SelectedIndex = 1;
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Image Tools" && t.IsEffectivelyVisible);

        viewModel.InstalledItemsSearchCollection.SearchText = "image";
        // "image" matches "Image Tools", so matching ignores case; FilteredItems narrows while
        // Items stays whole.
        Assert.Equal(["Image Tools"], viewModel.InstalledItemsSearchCollection.FilteredItems.Select(i => i.Item.Definition.Title));
        window.Close();
    }

    [AvaloniaFact]
    public async Task Update_BringsAnOlderVersionToTheNewest_UninstallDeletesTheFolder_AndMakesItAvailableAgain()
    {
        var package = await InstallSamplePackage();
        var index = await Manager.GetIndexAsync();
        // Installed at v1.0.0 through the manager before the browser opens, so the browser loads
        // it as installed.
        await Manager.InstallExtensionAsync(package, index.Single(e => e.Title == "Hello Nodes"), "v1.0.0");
        var (viewModel, window) = await OpenBrowser(package);
        var installed = Assert.Single(viewModel.InstalledItemsSearchCollection.Items);
        Assert.Equal("v1.0.0", installed.Item.Version);

        viewModel.SelectAllInstalledExtensionsCommand.Execute(null);
        await viewModel.UpdateSelectedExtensionsCommand.ExecuteAsync(null);
        Assert.Equal("v1.1.0", Assert.Single(viewModel.InstalledItemsSearchCollection.Items).Item.Version);

        Select(viewModel.InstalledItemsSearchCollection, "Hello Nodes");
        await viewModel.UninstallSelectedExtensionsCommand.ExecuteAsync(null);
        // Uninstalling deletes the extension's folder and returns it to the available list.
        Assert.False(Directory.Exists(installed.Item.Directory));
        Assert.Empty(viewModel.InstalledItemsSearchCollection.Items);
        Assert.Contains("Hello Nodes", Titles(viewModel.AvailableItemsSearchCollection));
        window.Close();
    }

    [AvaloniaFact]
    public async Task PackSavedFromInstalled_KeepsTheirVersions_AndInstallsThemAgainIntoAnotherPackage()
    {
        var package = await InstallSamplePackage();
        var index = await Manager.GetIndexAsync();
        // Installing from the "dev" branch records a version of the form "dev@" followed by a
        // commit.
        await Manager.InstallExtensionAsync(package, index.Single(e => e.Title == "Image Tools"), "dev");
        await Manager.InstallExtensionAsync(package, index.Single(e => e.Title == "Prompt Tools"), "v1.0.0");
        var (viewModel, window) = await OpenBrowser(package);
        var devVersion = viewModel.InstalledItemsSearchCollection.Items[0].Item.Version; // a branch at a commit
        Assert.StartsWith("dev@", devVersion);
        var name = "Pack " + Guid.NewGuid().ToString("N")[..8];

        viewModel.SelectAllInstalledExtensionsCommand.Execute(null);
        // The pack name is the command parameter; the pack is saved as JSON in the library's
        // ExtensionPacks folder.
        await viewModel.CreateExtensionPackFromInstalledCommand.ExecuteAsync(name);

        Assert.True(File.Exists(Path.Combine(Settings.LibraryDir, "ExtensionPacks", name + ".json")));
        Assert.Equal(name, viewModel.SelectedExtensionPack?.Name);
        Assert.Equal(["Image Tools", "Prompt Tools"], Titles(viewModel.SelectedExtensionPackSearchCollection));
        window.Close();

        var other = await InstallSamplePackage();
        var (otherViewModel, otherWindow) = await OpenBrowser(other);
        // The pack is stored in the library rather than in a package, so the other package's
        // browser lists it too.
        otherViewModel.SelectedExtensionPack = otherViewModel.ExtensionPacks.Single(p => p.Name == name);
        await otherViewModel.InstallExtensionPackCommand.ExecuteAsync(null);
        // Reinstalling from the pack restores each extension's recorded version, including the
        // branch and commit.
        Assert.Equal(
            [("Image Tools", devVersion), ("Prompt Tools", "v1.0.0")],
            otherViewModel.InstalledItemsSearchCollection.Items.Select(i => (i.Item.Definition.Title, i.Item.Version))
        );

        otherViewModel.DeleteExtensionPackCommand.Execute(otherViewModel.SelectedExtensionPack);
        Assert.DoesNotContain(otherViewModel.ExtensionPacks, p => p.Name == name);
        otherWindow.Close();
    }

    [AvaloniaFact]
    public async Task RequiredNodes_ClassifiesTheWorkflowsCustomNodes_AndInstallsTheTickedOnes()
    {
        var package = await InstallSamplePackage();
        var index = await Manager.GetIndexAsync();
        await Manager.InstallExtensionAsync(package, index.Single(e => e.Title == "Hello Nodes"));
        var file = Path.Combine(Path.GetTempPath(), $"sm-nodes-{Guid.NewGuid():N}.json"); // not in the Workflows folder the workflow tests count
        // KSampler is marked as a core node; HelloText comes from Hello Nodes, ImageFlip and
        // ImageCrop from Image Tools, and MysteryNode from nothing in the index.
        File.WriteAllText(
            file,
            """
            {"nodes":[
              {"id":1,"type":"KSampler","properties":{"cnr_id":"comfy-core"}},
              {"id":2,"type":"HelloText"},{"id":3,"type":"ImageFlip"},{"id":4,"type":"ImageCrop"},{"id":5,"type":"MysteryNode"}]}
            """
        );
        var viewModel = ActivatorUtilities.CreateInstance<WorkflowNodesDialogViewModel>(App.Services, Manager);
        viewModel.SelectedPackage = package;
        viewModel.Workflow = InstalledWorkflow.Load(file);
        await viewModel.LoadAsync();

        // Hello Nodes shows as installed, Image Tools as installable and preselected, and
        // MysteryNode as not in the index; KSampler yields no entry.
        Assert.Equal(
            [("Hello Nodes", true, false, false), ("Image Tools", false, true, false), ("MysteryNode", false, false, true)],
            viewModel.NodePacks.Select(p => (p.Extension.Title, p.IsInstalled, p.CanInstall && p.IsSelected, p.IsNotInIndex))
        );
        // The description lists the pack's nodes in their workflow order.
        Assert.Equal("Nodes: ImageFlip, ImageCrop", viewModel.NodePacks[1].Description);
        var window = new Window { Content = new WorkflowNodesDialog { DataContext = viewModel } };
        window.Show();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Image Tools");
        window.Close();

        // Installing the ticked entries clones Image Tools as a git repository into custom_nodes.
        await viewModel.InstallSelectedAsync();
        Assert.True(Directory.Exists(Path.Combine(package.FullPath, "custom_nodes", "image-tools", ".git")));
    }
}
