using System.Net.Http.Json;
using System.Text.Json.Serialization;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Database;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads GitHub's REST API (a repository's releases, branches and commits) and gives the addresses
/// of its repositories. With SM_GITHUB_URL (e.g. the local stand-in) one site serves both.
/// </summary>
public class GithubApiClient
{
    public const string BaseUrlVariable = "SM_GITHUB_URL";

    private readonly HttpClient httpClient;

    public GithubApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        this.httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd("StabilityMatrix");
        ApiUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, "https://api.github.com");
        RepositoriesUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, "https://github.com");
    }

    /// <summary>
    /// The API's root, ending in '/'.
    /// </summary>
    public Uri ApiUrl { get; }

    /// <summary>
    /// The root of the repositories' pages and clone addresses, ending in '/'.
    /// </summary>
    public Uri RepositoriesUrl { get; }

    /// <summary>
    /// The repository's page; with ".git" added, its clone address.
    /// </summary>
    public string GetRepositoryUrl(string owner, string repository) => new Uri(RepositoriesUrl, $"{owner}/{repository}").AbsoluteUri;

    public async Task<IReadOnlyList<PackageVersion>> GetAllReleases(string owner, string repository, CancellationToken cancellationToken = default) =>
        (await Get<List<Release>>($"repos/{owner}/{repository}/releases", cancellationToken).ConfigureAwait(false))
            .Select(r => new PackageVersion(r.TagName, r.Body, r.Prerelease))
            .ToList();

    public async Task<IReadOnlyList<PackageVersion>> GetAllBranches(string owner, string repository, CancellationToken cancellationToken = default) =>
        (await Get<List<Branch>>($"repos/{owner}/{repository}/branches", cancellationToken).ConfigureAwait(false))
            .Select(b => new PackageVersion(b.Name))
            .ToList();

    /// <summary>
    /// The branch's commits, newest first, one page of them.
    /// </summary>
    public async Task<IReadOnlyList<GitCommit>> GetAllCommits(
        string owner,
        string repository,
        string branch,
        int page = 1,
        int perPage = 10,
        CancellationToken cancellationToken = default
    ) =>
        (
            await Get<List<Commit>>(
                    $"repos/{owner}/{repository}/commits?sha={Uri.EscapeDataString(branch)}&page={page}&per_page={perPage}",
                    cancellationToken
                )
                .ConfigureAwait(false)
        )
            .Select(c => new GitCommit(c.Sha, c.Details?.Message, c.Details?.Author?.Date))
            .ToList();

    private async Task<T> Get<T>(string path, CancellationToken cancellationToken) =>
        await httpClient.GetFromJsonAsync<T>(new Uri(ApiUrl, path), cancellationToken).ConfigureAwait(false)
        ?? throw new InvalidOperationException($"Empty answer from {path}");

    private record Release([property: JsonPropertyName("tag_name")] string TagName, string? Body, bool Prerelease);

    private record Branch(string Name);

    private record Commit(string Sha, [property: JsonPropertyName("commit")] CommitDetails? Details);

    private record CommitDetails(string? Message, CommitAuthor? Author);

    private record CommitAuthor(DateTimeOffset? Date);
}
