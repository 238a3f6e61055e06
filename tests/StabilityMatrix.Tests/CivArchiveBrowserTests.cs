using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.CivArchive;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

public class CivArchiveBrowserTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// The tab's view model as the program makes it, reading the stand-in at the given address.
    /// </summary>
    private static CivArchiveBrowserViewModel NewViewModel(Uri baseUrl) =>
        new(new CivArchiveApiClient(new HttpClient(), baseUrl), App.Services, App.Services.GetRequiredService<ISettingsManager>());

    private Uri StandIn => new(fixture.Client.BaseUrl, "civarchive/");

    /// <summary>
    /// Showing the window attaches the page to a visual tree. Without that, GetVisualDescendants
    /// would find no controls and IsEffectivelyVisible would not reflect the layout.
    /// </summary>
    private static (Window, CivArchiveBrowserPage) Show(CivArchiveBrowserViewModel viewModel)
    {
        var page = new CivArchiveBrowserPage { DataContext = viewModel };
        var window = new Window { Width = 1280, Height = 900, Content = page };
        window.Show();
        return (window, page);
    }

    /// <summary>
    /// Names are compared in order, so the asserts below also check the order in which results come
    /// back.
    /// </summary>
    private static string[] Names(CivArchiveBrowserViewModel viewModel) => viewModel.Results.Select(r => r.Name).ToArray();

    /// <summary>
    /// IsEffectivelyVisible drops controls hidden by themselves or by any ancestor. This keeps the
    /// Single lookups below to exactly one on-screen match.
    /// </summary>
    private static T[] Visible<T>(Window window) where T : Control =>
        window.GetVisualDescendants().OfType<T>().Where(c => c.IsEffectivelyVisible).ToArray();

    [AvaloniaFact]
    public async Task SearchFindsTheMatchingModelsAsCards_AFilterNarrowsThem()
    {
        var viewModel = NewViewModel(StandIn);
        var (window, _) = Show(viewModel); // loading the page searches
        await Until(() => viewModel.Results.Count == 4, window);
        Assert.Equal(["Sample Negative Embedding", "Sample Portrait", "Sample Ink Style", "Sample Anime Eyes"], Names(viewModel));

        viewModel.SearchQuery = "alice";
        // Runs the Search button's bound command directly with a null parameter, so the test
        // exercises the binding without simulating pointer input.
        Visible<Button>(window).Single(b => b.Content as string == "Search").Command!.Execute(null);
        await Until(() => viewModel.Results.Count == 2, window);
        Assert.Equal(["Sample Portrait", "Sample Anime Eyes"], Names(viewModel));

        // Only the toggle's IsChecked changes here and no search is run, so the wait below passes
        // only if checking a type filter re-filters the results on its own.
        Visible<ToggleButton>(window).Single(t => t.Content as string == "LORA").IsChecked = true;
        await Until(() => viewModel.Results.Count == 1, window);
        var result = Assert.Single(viewModel.Results);
        // One tuple compares name, base model and both flags at once, so a failure shows all four
        // values.
        Assert.Equal(("Sample Anime Eyes", "SD 1.5", true, true), (result.Name, result.BaseModel, result.IsNsfw, result.IsDeleted));
        // The card shows the download count shortly.
        await Until(() => Visible<TextBlock>(window).Any(t => t.Text == "4.1K"), window);
        window.Close();
    }

    [AvaloniaFact]
    public async Task CardOpensDetails_FileDownloadsIntoItsModelsFolderAndShowsInstalled_BackReturnsToResults()
    {
        var viewModel = NewViewModel(StandIn);
        var (window, page) = Show(viewModel);
        // Other buttons inside a card inherit the card's DataContext, so the transparent-full
        // class is what picks the card button itself.
        bool IsCard(Button b) => b.DataContext is CivArchiveSearchResult { Name: "Sample Ink Style" } && b.Classes.Contains("transparent-full");
        await Until(() => viewModel.Results.Count == 4 && Visible<Button>(window).Any(IsCard), window);
        var card = Visible<Button>(window).Single(IsCard);
        // Passes the card's CommandParameter, as a click on the card would.
        card.Command!.Execute(card.CommandParameter);

        // Details is read straight after the command, so the test relies on the command setting it
        // at once. Its content loads later, hence the wait for the download button.
        var details = viewModel.Details!;
        await Until(() => Visible<Button>(window).Any(b => ToolTip.GetTip(b) as string == "Download this file"), window);
        Assert.Equal(["inkstyle", "black ink drawing"], details.SelectedVersion!.TrainedWords);
        Assert.False(details.IsInstalled);
        var download = Visible<Button>(window).Single(b => ToolTip.GetTip(b) as string == "Download this file");
        download.Command!.Execute(download.CommandParameter);

        // The expected target is LibraryDir/Models/Lora, the folder for a LORA model.
        var file = Path.Combine(App.Services.GetRequiredService<ISettingsManager>().LibraryDir, "Models", "Lora", "sampleInkStyle.safetensors");
        await Until(() => details.IsInstalled, window);
        Assert.Equal("sample weights: sampleInkStyle.safetensors\n", File.ReadAllText(file));
        var info = ConnectedModelInfo.ReadBeside(file)!;
        Assert.Equal(("CivArchive", 1002, 2101, "LORA"), (info.Source, info.ModelId, info.VersionId, info.ModelType));
        Assert.Contains(Visible<TextBlock>(window), t => t.Text == "Installed");

        // The download menu's command puts the primary file into the chosen models folder.
        var detailsPage = window.GetVisualDescendants().OfType<CivArchiveDetailsPage>().Single();
        ((System.Windows.Input.ICommand)detailsPage.Resources["DownloadModelToLocationCommand"]!).Execute(Path.Combine("Models", "VAE"));
        // Two GetDirectoryName steps climb from Models/Lora/sampleInkStyle.safetensors to Models.
        // The VAE folder is then joined there, giving Models/VAE/sampleInkStyle.safetensors.
        var chosen = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(file))!, "VAE", "sampleInkStyle.safetensors");
        // The wait is on the info file beside the copy in VAE, not on the model file itself.
        await Until(() => File.Exists(chosen + ConnectedModelInfo.FileSuffix), window);

        // The first GoBack closes the details and clears Details. The second returns false because
        // the results list is the tab's root.
        Assert.True(page.GoBack());
        Assert.Null(viewModel.Details);
        // The result card reflects the download made from the details page.
        Assert.True(viewModel.Results.Single(r => r.Name == "Sample Ink Style").IsInstalled);
        Assert.False(page.GoBack()); // nothing more to go back to within the tab
        window.Close();
    }

    [AvaloniaFact]
    public async Task SiteNotAnswering_ShowsAnErrorInsteadOfResults()
    {
        // Port 1 on loopback is assumed to have no listener, so every request from this view model
        // fails to connect.
        var viewModel = NewViewModel(new Uri("http://127.0.0.1:1/"));
        var (window, _) = Show(viewModel);
        // Both conditions are needed: an error set while loading is still true would let the
        // assertions race the end of the search.
        await Until(() => viewModel.ErrorMessage is not null && !viewModel.IsLoading, window);
        Assert.Empty(viewModel.Results);
        Assert.Contains(Visible<TextBlock>(window), t => t.Text?.StartsWith("Could not reach CivArchive") == true);

        // The details view model gets its own client at the same unreachable address, apart from
        // the tab.
        var details = new CivArchiveDetailsPageViewModel(
            new CivArchiveApiClient(new HttpClient(), new Uri("http://127.0.0.1:1/")),
            App.Services.GetRequiredService<ITrackedDownloadService>(),
            App.Services.GetRequiredService<ISettingsManager>()
        );
        // LoadAsync is expected to complete without throwing and to report the failure through
        // ErrorMessage.
        await details.LoadAsync(1001);
        Assert.StartsWith("Could not load the model", details.ErrorMessage);
        window.Close();
    }
}
