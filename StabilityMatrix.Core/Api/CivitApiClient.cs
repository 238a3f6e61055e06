using System.Net.Http.Json;
using StabilityMatrix.Core.Models.Api;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads CivitAI's models API: one model with its versions, files and images, and models queries.
/// </summary>
public class CivitApiClient
{
    /// <summary>
    /// The environment variable that points the client at another site (e.g. the local stand-in).
    /// </summary>
    public const string BaseUrlVariable = "SM_CIVITAI_URL";

    public const string DefaultBaseUrl = "https://civitai.com";

    private readonly HttpClient httpClient;

    public CivitApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The site's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    public async Task<CivitModel> GetModelAsync(int modelId, CancellationToken cancellationToken = default) =>
        await httpClient.GetFromJsonAsync<CivitModel>(new Uri(BaseUrl, $"api/v1/models/{modelId}"), cancellationToken)
            .ConfigureAwait(false)
        ?? throw new HttpRequestException($"No model {modelId}");

    public async Task<CivitModelsPage> GetModelsAsync(
        CivitModelsRequest request,
        CancellationToken cancellationToken = default
    )
    {
        var query = new List<string> { $"limit={request.Limit}", $"page={request.Page}" };
        if (request.Query is { Length: > 0 } text)
            query.Add("query=" + Uri.EscapeDataString(text));
        query.AddRange((request.Types ?? []).Select(type => "types=" + Uri.EscapeDataString(type)));
        query.AddRange((request.BaseModels ?? []).Select(model => "baseModels=" + Uri.EscapeDataString(model)));
        if (request.Ids is { Count: > 0 } ids)
            query.Add("ids=" + string.Join(",", ids));
        if (request.Sort is not null)
            query.Add("sort=" + Uri.EscapeDataString(request.Sort));
        if (request.Nsfw is { } nsfw)
            query.Add("nsfw=" + (nsfw ? "true" : "false"));
        var url = new Uri(BaseUrl, "api/v1/models?" + string.Join("&", query));
        return await httpClient.GetFromJsonAsync<CivitModelsPage>(url, cancellationToken).ConfigureAwait(false) ?? new();
    }

    /// <summary>
    /// The model version that has a file of this hash (SHA256, BLAKE3 or AutoV2), or null when the site knows none.
    /// </summary>
    public async Task<CivitModelVersion?> GetModelVersionByHashAsync(string hash, CancellationToken cancellationToken = default)
    {
        using var response = await httpClient
            .GetAsync(new Uri(BaseUrl, $"api/v1/model-versions/by-hash/{hash}"), cancellationToken)
            .ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CivitModelVersion>(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The model's page on the site.
    /// </summary>
    public Uri GetModelPageUrl(int modelId) => new(BaseUrl, $"models/{modelId}");
}
