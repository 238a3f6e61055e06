using System.Net.Http.Json;
using StabilityMatrix.Core.Models.Api.OpenModelsDb;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads OpenModelDB's API, which serves the whole database as JSON files: the models index, the
/// tags and the architectures, each keyed by id. Also gives the addresses of the site's pages.
/// </summary>
public class OpenModelDbApiClient
{
    /// <summary>
    /// The environment variable that points the client at another site (e.g. the local stand-in).
    /// </summary>
    public const string BaseUrlVariable = "SM_OPENMODELDB_URL";

    public const string DefaultBaseUrl = "https://openmodeldb.info";

    private readonly HttpClient httpClient;

    public OpenModelDbApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The site's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    /// <summary>
    /// Every model of the database, each with its <see cref="OpenModelDbModel.Id"/>.
    /// </summary>
    public async Task<IReadOnlyList<OpenModelDbModel>> GetModelsAsync(CancellationToken cancellationToken = default)
    {
        var models = await GetIndexAsync<OpenModelDbModel>("models.json", cancellationToken).ConfigureAwait(false);
        return models.Select(pair => pair.Value with { Id = pair.Key }).ToList();
    }

    public Task<Dictionary<string, OpenModelDbTag>> GetTagsAsync(CancellationToken cancellationToken = default) =>
        GetIndexAsync<OpenModelDbTag>("tags.json", cancellationToken);

    public Task<Dictionary<string, OpenModelDbArchitecture>> GetArchitecturesAsync(
        CancellationToken cancellationToken = default
    ) => GetIndexAsync<OpenModelDbArchitecture>("architectures.json", cancellationToken);

    /// <summary>
    /// The model's page on the site.
    /// </summary>
    public Uri GetModelPageUrl(string modelId) => new(BaseUrl, $"models/{Uri.EscapeDataString(modelId)}");

    /// <summary>
    /// The site's list of the models of one architecture.
    /// </summary>
    public Uri GetArchitectureUrl(string architectureId) =>
        new(BaseUrl, $"?t={Uri.EscapeDataString("arch:" + architectureId)}");

    private async Task<Dictionary<string, T>> GetIndexAsync<T>(string file, CancellationToken cancellationToken) =>
        await httpClient.GetFromJsonAsync<Dictionary<string, T>>(new Uri(BaseUrl, $"api/v1/{file}"), cancellationToken)
            .ConfigureAwait(false)
        ?? [];
}
