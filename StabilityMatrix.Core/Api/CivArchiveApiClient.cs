using System.Net.Http.Json;
using StabilityMatrix.Core.Models.Api.CivArchive;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads CivArchive, the archive of models (also of those deleted from the sites they came from):
/// search, a model's details with its versions, files and their mirrors, and the site's pages.
/// </summary>
public class CivArchiveApiClient
{
    /// <summary>
    /// The environment variable that points the client at another site (e.g. the local stand-in).
    /// </summary>
    public const string BaseUrlVariable = "SM_CIVARCHIVE_URL";

    public const string DefaultBaseUrl = "https://civitaiarchive.com";

    private readonly HttpClient httpClient;

    public CivArchiveApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The site's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    /// <summary>
    /// The models whose name, creator or tags hold the query, of any of the given types and base
    /// models (all when none is given), most downloaded first.
    /// </summary>
    public async Task<IReadOnlyList<CivArchiveSearchResult>> SearchAsync(
        string? query,
        IEnumerable<string> types,
        IEnumerable<string> baseModels,
        CancellationToken cancellationToken = default
    )
    {
        var parameters = types
            .Select(type => "type=" + Uri.EscapeDataString(type))
            .Concat(baseModels.Select(baseModel => "baseModel=" + Uri.EscapeDataString(baseModel)))
            .Prepend("query=" + Uri.EscapeDataString(query ?? ""));
        return await httpClient
                .GetFromJsonAsync<List<CivArchiveSearchResult>>(
                    new Uri(BaseUrl, "api/search?" + string.Join('&', parameters)),
                    cancellationToken
                )
                .ConfigureAwait(false) ?? [];
    }

    public async Task<CivArchiveModel> GetModelAsync(int modelId, CancellationToken cancellationToken = default) =>
        await httpClient
            .GetFromJsonAsync<CivArchiveModel>(new Uri(BaseUrl, $"api/models/{modelId}"), cancellationToken)
            .ConfigureAwait(false) ?? throw new HttpRequestException($"No model {modelId}");

    /// <summary>
    /// The model's page on the site.
    /// </summary>
    public Uri GetModelPageUrl(int modelId) => new(BaseUrl, $"models/{modelId}");
}
