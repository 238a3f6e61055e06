using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using ModelSites;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.Api.HuggingFace;

namespace StabilityMatrix.Tests;

/// <summary>
/// Starts the local model-site stand-in on a free port of 127.0.0.1 for the client tests.
/// </summary>
public sealed class ModelSitesFixture : IAsyncLifetime
{
    private WebApplication app = null!;

    public HuggingFaceApiClient Client { get; private set; } = null!;

    public async ValueTask InitializeAsync()
    {
        // Port 0 lets the system pick a free port, so the real address is only known after
        // StartAsync.
        app = ModelSitesServer.Create(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Client = new HuggingFaceApiClient(new HttpClient(), new Uri(address));
    }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}

public class HuggingFaceApiClientTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    private HuggingFaceApiClient Client => fixture.Client;

    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    [Fact]
    public async Task SearchModels_FindsRepoByName_SortedByDownloads()
    {
        var page = await Client.SearchModelsAsync("controlnet", HuggingFaceSearchSort.Downloads, cancellationToken: Ct);

        var model = Assert.Single(page.Items);
        Assert.Equal("lllyasviel/ControlNet-v1-1", model.Id);
        Assert.Equal("lllyasviel", model.Author);
        Assert.Equal("ControlNet-v1-1", model.Name);
        Assert.False(page.HasNextPage);

        var all = await Client.SearchModelsAsync(null, HuggingFaceSearchSort.Downloads, cancellationToken: Ct);
        // A null query lists all models. Comparing with a descending sort by downloads checks the
        // order without naming the ids.
        Assert.Equal(all.Items.OrderByDescending(m => m.Downloads), all.Items);
    }

    [Fact]
    public async Task SearchModels_PagesUntilTheLastPage()
    {
        // An empty query with a page size of 2 walks all five models as pages of 2, 2 and 1.
        // FLUX.1-dev is expected first by likes.
        var page = await Client.SearchModelsAsync("", HuggingFaceSearchSort.Likes, pageSize: 2, cancellationToken: Ct);
        var ids = page.Items.Select(m => m.Id).ToList();
        while (page.HasNextPage)
        {
            page = await Client.GetNextPageAsync(page, Ct);
            ids.AddRange(page.Items.Select(m => m.Id));
        }

        Assert.Equal(5, ids.Count);
        Assert.Equal(5, ids.Distinct().Count());
        Assert.Equal("black-forest-labs/FLUX.1-dev", ids[0]);
        // Asking for the page after the last one throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Client.GetNextPageAsync(page, Ct));
    }

    [Fact]
    public async Task GetRepoFiles_ListsFilesAndFoldersWithSizes()
    {
        var files = await Client.GetRepoFilesAsync("stabilityai/stable-diffusion-xl-base-1.0", cancellationToken: Ct);

        // Folders appear as entries of their own, with IsDirectory set.
        Assert.Contains(files, f => f is { Path: "vae", IsDirectory: true });
        var vae = Assert.Single(files, f => f.Path == "vae/diffusion_pytorch_model.safetensors");
        Assert.Equal(("vae", "diffusion_pytorch_model.safetensors"), (vae.Directory, vae.Name));
        Assert.True(vae.Size > 0);

        // An unknown repository surfaces as HttpRequestException rather than an empty list.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client.GetRepoFilesAsync("nobody/missing", cancellationToken: Ct));
    }

    [Fact]
    public async Task FileDownloadUrl_OfCuratedItem_ReturnsTheFileBytes()
    {
        var item = HuggingfaceItem.LoadCuratedList().First(i => i.ModelCategory == "ControlNet");
        var files = await Client.GetRepoFilesAsync(item.RepositoryPath, cancellationToken: Ct);
        // The size from the listing is compared with the downloaded byte count below.
        var size = files.Single(f => f.Path == item.Files[0]).Size;

        using var http = new HttpClient();
        var bytes = await http.GetByteArrayAsync(Client.GetFileDownloadUrl(item.RepositoryPath, item.Files[0]), Ct);

        Assert.Equal(size, bytes.Length);
        // The first two bytes are checked against PK, the signature at the start of a zip file.
        Assert.Equal("PK"u8.ToArray(), bytes[..2]);
    }
}
