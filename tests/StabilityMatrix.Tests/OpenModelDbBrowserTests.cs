/*
 * Exercises the OpenModelDb browser page and its model details dialog against the server behind
 * ModelSitesFixture, which every test in the class shares. NewViewModel builds the page's view
 * model on a new API client for that server plus the app's services. Show puts the page in a
 * headless window, and loading the page starts the index load that the first test waits for. The
 * second test fetches one model through the client, shows its details dialog, imports a file into
 * the library's Models/ESRGAN folder and deletes it again.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Labs.Controls;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

public class OpenModelDbBrowserTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// The page's view model as the program makes it, reading the stand-in started for these tests.
    /// </summary>
    private OpenModelDbApiClient NewClient() => new(new HttpClient(), fixture.Client.BaseUrl);

    private OpenModelDbBrowserViewModel NewViewModel() =>
        new(
            NewClient(),
            App.Services,
            App.Services.GetRequiredService<INotificationService>()
        );

    private static Window Show(OpenModelDbBrowserViewModel viewModel)
    {
        var window = new Window { Width = 1280, Height = 900, Content = new OpenModelDbBrowserPage { DataContext = viewModel } };
        window.Show();
        return window;
    }

    /// <summary>
    /// Card names in the order ModelCardsView presents them, so sorting and filtering show up in
    /// the array.
    /// </summary>
    private static string[] Names(OpenModelDbBrowserViewModel viewModel) =>
        viewModel.ModelCardsView.Select(card => card.Model.Name).ToArray();

    [AvaloniaFact]
    public async Task EmptyQuerySortsAllModels_SearchFindsOneCardWithItsThumbnailAndTags()
    {
        var viewModel = NewViewModel();
        var window = Show(viewModel); // loading the page loads the index

        await Until(() => viewModel.ModelCardsView.Count == 4, window);
        // Before any sort option is chosen, the cards keep this order.
        Assert.Equal(["SampleJpeg", "SampleSharp", "SampleAnime", "SampleFace"], Names(viewModel));
        viewModel.SelectedSortOption = OpenModelDbSortOption.Name;
        // Sorting by name gives alphabetical order.
        Assert.Equal(["SampleAnime", "SampleFace", "SampleJpeg", "SampleSharp"], Names(viewModel));

        viewModel.SearchQuery = "cartoon";
        // Refresh applies the query; only SampleAnime matches "cartoon", and it carries the
        // Cartoon tag.
        await viewModel.RefreshCommand.ExecuteAsync(null);

        var card = Assert.Single(viewModel.ModelCardsView);
        Assert.Equal("SampleAnime", card.Model.Name);
        Assert.Equal("2x Compact", card.ModelType);
        Assert.Equal(["Anime", "Cartoon"], card.Tags.Select(tag => tag.TagName));
        // The card's page URL and thumbnail are resolved against the fixture's base URL.
        Assert.Equal(new Uri(fixture.Client.BaseUrl, "models/2x-SampleAnime").AbsoluteUri, card.Url);
        Assert.Equal(new Uri(fixture.Client.BaseUrl, "images/anime.png"), card.ThumbnailUri);
        // The card shows the thumbnail that the stand-in serves.
        await Until(() => window.GetVisualDescendants().OfType<AsyncImage>().Any(i => i.State == AsyncImageState.Loaded));
        window.Close();
    }

    [AvaloniaFact]
    public async Task DetailsDialog_ImportButtonDownloadsTheChosenFileIntoModelsEsrgan_DeleteRemovesIt()
    {
        // The card's command shows this dialog over the program's main window, which headless tests
        // have not: the test shows it over its own window.
        var details = App.Services.GetRequiredService<OpenModelDbModelDetailsViewModel>();
        details.Model = (await NewClient().GetModelsAsync(TestContext.Current.CancellationToken)).Single(m => m.Id == "1x-SampleJpeg");
        var window = new Window { Width = 1280, Height = 900 };
        window.Show();
        // The ShowAsync task is kept and awaited after the import has closed the dialog.
        var shown = details.GetDialog().ShowAsync(window);
        await Until(() => window.GetVisualDescendants().OfType<OpenModelDbModelDetailsDialog>().Any(), window);

        // Each resource is labelled with its format and file name.
        Assert.Equal(["pytorch: 1x-SampleJpeg.pth", "onnx: 1x-SampleJpeg.onnx"], details.Resources.Select(r => r.Label));
        // Picks the onnx file, so the pytorch resource must stay unimported.
        var onnx = details.SelectedResource = details.Resources[1];
        // Lays out the dialog so the Import button is present to be found.
        window.UpdateLayout();
        var import = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Import");
        import.Command!.Execute(import.CommandParameter);

        // Import places the chosen file in the library's Models/ESRGAN folder under its own file
        // name.
        var file = Path.Combine(App.Services.GetRequiredService<ISettingsManager>().LibraryDir, "Models", "ESRGAN", "1x-SampleJpeg.onnx");
        await Until(() => onnx.IsImported, window);
        Assert.Equal("sample weights: 1x-SampleJpeg.onnx\n", File.ReadAllText(file));
        Assert.False(details.Resources[0].IsImported);
        Assert.Equal(FAContentDialogResult.Primary, await shown); // import closed it

        // Delete removes the file and clears the resource's imported flag.
        details.DeleteCommand.Execute(null);
        Assert.False(File.Exists(file));
        Assert.False(onnx.IsImported);
        window.Close();
    }
}
