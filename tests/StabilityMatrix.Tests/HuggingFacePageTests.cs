/*
 * Headless UI tests of the Hugging Face page. Each test builds the page's view model over the
 * fixture's client and drives search, paging, opening a repository, ticking files, import and
 * hiding installed files. The tests read results through the view model, and the paging test also
 * reads them through the visual tree. Imported and pre-existing files live under the Models folder
 * of the app's library directory. That folder comes from the shared service container, so the
 * tests see each other's files there. SearchDelay is zero so that setting SearchQuery starts a
 * search without waiting.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

public class HuggingFacePageTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// Resolved on each access from the app's settings manager, so it follows whatever library
    /// directory is current.
    /// </summary>
    private static string ModelsDir => App.Services.GetRequiredService<ISettingsManager>().LibraryDir.JoinDir("Models");

    /// <summary>
    /// The page's view model as the program makes it, reading the stand-in started for these tests.
    /// </summary>
    private HuggingFacePageViewModel NewViewModel() =>
        new(
            fixture.Client,
            App.Services.GetRequiredService<ITrackedDownloadService>(),
            App.Services.GetRequiredService<ISettingsManager>()
        )
        {
            SearchDelay = TimeSpan.Zero
        };

    /// <summary>
    /// The paging test relies on the fixed 400-pixel height to get a results list taller than its
    /// viewport.
    /// </summary>
    private static Window Show(HuggingFacePageViewModel viewModel, double width = 1280)
    {
        var window = new Window { Width = width, Height = 400, Content = new HuggingFacePage { DataContext = viewModel } };
        window.Show();
        return window;
    }

    [AvaloniaFact]
    public async Task SearchOpenRepoTickTwoFilesImport_BothFilesLandInTheModelsFolder()
    {
        var viewModel = NewViewModel();
        var window = Show(viewModel);

        viewModel.SearchQuery = "controlnet";
        await Until(() => viewModel.SearchResults.Count == 1);
        window.UpdateLayout();
        // Single fails unless exactly one result card is in the visual tree; executing its command
        // stands in for a click that opens the repository.
        var card = window.GetVisualDescendants().OfType<Button>().Single(b => b.DataContext is HuggingFaceSearchResultViewModel);
        card.Command!.Execute(null);
        await Until(() => viewModel.FilteredFiles.Count > 0);

        // Only the two .pth files are ticked, so SelectedCount must be exactly 2 before import.
        var files = viewModel.FilteredFiles.Where(f => f.Path.EndsWith(".pth")).ToList();
        Assert.Equal(2, files.Count);
        files.ForEach(f => f.IsSelected = true);
        Assert.Equal(2, viewModel.SelectedCount);
        await viewModel.ImportCommand.ExecuteAsync(null);

        Assert.All(files, f => Assert.True(File.Exists(Path.Combine(ModelsDir, "ControlNet", f.Name))));
        Assert.All(files, f => Assert.True(f.IsInstalled));
        Assert.Equal(0, viewModel.SelectedCount);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ScrollingPagesUntilTheLastPage_ThenAnEmptyQueryReturnsToTheCategories()
    {
        var viewModel = NewViewModel();
        viewModel.PageSize = 2;
        var window = Show(viewModel, width: 300); // one card a row

        // Every stand-in repository's id holds an "a": 5 results in pages of 2, each asked for
        // when the results are scrolled to their end.
        viewModel.SearchQuery = "a";
        await Until(() => viewModel.SearchResults.Count >= 2); // the layout may ask for the next page at once
        window.UpdateLayout();
        // The results list is the one visible scroll viewer whose content is taller than its
        // viewport; Single fails if there is none or more than one.
        var results = window.GetVisualDescendants().OfType<ScrollViewer>().Single(v => v.IsEffectivelyVisible && v.Extent.Height > v.Viewport.Height);
        // The second delegate scrolls to the bottom of the extent and lays out again, which asks
        // for further pages until HasReachedEnd is set.
        await Until(
            () => viewModel.HasReachedEnd,
            () =>
            {
                results.Offset = new Vector(0, results.Extent.Height);
                window.UpdateLayout();
            }
        );
        // One more page request after the end must add nothing: 5 distinct ids and 5 items in all
        // show no page was appended twice.
        await viewModel.LoadNextPageCommand.ExecuteAsync(null);
        Assert.Equal(5, viewModel.SearchResults.Select(r => r.Id).Distinct().Count());
        Assert.Equal(5, viewModel.SearchResults.Count);

        viewModel.SearchQuery = "";
        Assert.True(viewModel.IsCategoriesVisible);
        Assert.False(viewModel.IsSearchMode);
        Assert.Empty(viewModel.SearchResults);
        Assert.NotEmpty(viewModel.Categories);
        window.Close();
    }

    [AvaloniaFact]
    public async Task FileInAModelsFolder_IsInstalledThere_AndHideInstalledDropsItFromListAndTree()
    {
        // A file with the repository's VAE file name already in Models/VAE makes that file count
        // as installed and defaults its target folder to VAE.
        var installed = Path.Combine(ModelsDir, "VAE", "diffusion_pytorch_model.safetensors");
        Directory.CreateDirectory(Path.GetDirectoryName(installed)!);
        File.WriteAllText(installed, "weights");
        var viewModel = NewViewModel();

        viewModel.SearchQuery = "stable-diffusion-xl";
        await Until(() => viewModel.SearchResults.Count == 1);
        await viewModel.SearchResults[0].SelectCommand.ExecuteAsync(null);

        var vae = viewModel.FilteredFiles.Single(f => f.Path == "vae/diffusion_pytorch_model.safetensors");
        Assert.True(vae.IsInstalled);
        Assert.Equal(SharedFolderType.VAE, vae.SelectedDirectory);

        viewModel.HideInstalled = true;
        Assert.DoesNotContain(vae, viewModel.FilteredFiles);
        // Hiding installed files also prunes the tree, so the vae node keeps only config.json.
        Assert.Equal(["config.json"], viewModel.TreeNodes.Single(n => n.Label == "vae").Children.Select(c => c.Label));
    }
}
