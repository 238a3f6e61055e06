using System.Net.Http.Json;
using StabilityMatrix.Core.Models.Api.HuggingFace;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads HuggingFace's model API: model search, a repository's files, and where a file downloads from.
/// </summary>
public class HuggingFaceApiClient
{
    /// <summary>
    /// The environment variable that points the client at another site (e.g. the local stand-in).
    /// </summary>
    public const string BaseUrlVariable = "SM_HUGGINGFACE_URL";

    public const string DefaultBaseUrl = "https://huggingface.co";

    /// <summary>
    /// The fields a search result carries besides the repository's id.
    /// </summary>
    private const string ExpandedFields =
        "&expand=author&expand=pipeline_tag&expand=library_name&expand=downloads&expand=likes&expand=lastModified";

    private readonly HttpClient httpClient;

    public HuggingFaceApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The site's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    /// <summary>
    /// The first page of the model repositories whose name holds the query (all when it is empty).
    /// </summary>
    public Task<HuggingFaceSearchPage> SearchModelsAsync(
        string? query,
        HuggingFaceSearchSort sort,
        int pageSize = 30,
        CancellationToken cancellationToken = default
    )
    {
        var sortKey = sort switch
        {
            HuggingFaceSearchSort.Trending => "trendingScore",
            HuggingFaceSearchSort.Downloads => "downloads",
            HuggingFaceSearchSort.Likes => "likes",
            HuggingFaceSearchSort.LastModified => "lastModified",
            HuggingFaceSearchSort.CreatedAt => "createdAt",
            _ => throw new ArgumentOutOfRangeException(nameof(sort))
        };
        var url = new Uri(
            BaseUrl,
            $"api/models?search={Uri.EscapeDataString(query ?? "")}&sort={sortKey}&direction=-1&limit={pageSize}{ExpandedFields}"
        );
        return GetSearchPageAsync(url, cancellationToken);
    }

    /// <summary>
    /// The page after the given one; call only when it <see cref="HuggingFaceSearchPage.HasNextPage"/>.
    /// </summary>
    public Task<HuggingFaceSearchPage> GetNextPageAsync(
        HuggingFaceSearchPage page,
        CancellationToken cancellationToken = default
    ) =>
        GetSearchPageAsync(
            page.NextPageUrl ?? throw new InvalidOperationException("The search has no further page"),
            cancellationToken
        );

    /// <summary>
    /// Every file and folder of a repository ("owner/name") at a revision, with sizes.
    /// </summary>
    public async Task<IReadOnlyList<HuggingFaceRepoFile>> GetRepoFilesAsync(
        string repoId,
        string revision = "main",
        CancellationToken cancellationToken = default
    )
    {
        var files = new List<HuggingFaceRepoFile>();
        Uri? url = new(BaseUrl, $"api/models/{repoId}/tree/{Uri.EscapeDataString(revision)}?recursive=true");
        // Large trees come in pages, each naming the next in its Link header.
        while (url is not null)
        {
            (var page, url) = await GetPageAsync<HuggingFaceRepoFile>(url, cancellationToken).ConfigureAwait(false);
            files.AddRange(page);
        }
        return files;
    }

    /// <summary>
    /// Where a file of a repository downloads from.
    /// </summary>
    public Uri GetFileDownloadUrl(string repoId, string filePath, string revision = "main") =>
        new(BaseUrl, $"{repoId}/resolve/{Uri.EscapeDataString(revision)}/{EscapePath(filePath)}");

    private async Task<HuggingFaceSearchPage> GetSearchPageAsync(Uri url, CancellationToken cancellationToken)
    {
        var (models, next) = await GetPageAsync<HuggingFaceModel>(url, cancellationToken).ConfigureAwait(false);
        return new HuggingFaceSearchPage(models, next);
    }

    /// <summary>
    /// One page of a JSON list, and the next page's address from the <c>Link: &lt;url&gt;; rel="next"</c> header.
    /// </summary>
    private async Task<(List<T> Items, Uri? NextPageUrl)> GetPageAsync<T>(Uri url, CancellationToken cancellationToken)
    {
        using var response = await httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var items = await response.Content.ReadFromJsonAsync<List<T>>(cancellationToken).ConfigureAwait(false);
        return (items ?? [], GetNextLink(response));
    }

    private static string EscapePath(string path) => string.Join('/', path.Split('/').Select(Uri.EscapeDataString));

    private static Uri? GetNextLink(HttpResponseMessage response)
    {
        if (!response.Headers.TryGetValues("Link", out var values))
            return null;

        foreach (var link in values.SelectMany(value => value.Split(',')))
        {
            var parts = link.Split(';', StringSplitOptions.TrimEntries);
            if (
                parts.Length > 1
                && parts[0].StartsWith('<')
                && parts[0].EndsWith('>')
                && parts.Skip(1).Any(part => part.Replace(" ", "") == "rel=\"next\"")
            )
            {
                return new Uri(response.RequestMessage!.RequestUri!, parts[0][1..^1]);
            }
        }
        return null;
    }
}
