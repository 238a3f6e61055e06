using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Api;

/// <summary>
/// Reads PyPI's JSON API for what only the index knows: the released versions of a package. Also
/// gives the arguments that point pip at the same index.
/// </summary>
public class PyPiApiClient
{
    /// <summary>
    /// The environment variable that points the client (and pip) at another index, e.g. the local stand-in.
    /// </summary>
    public const string BaseUrlVariable = "SM_PYPI_URL";

    public const string DefaultBaseUrl = "https://pypi.org";

    private readonly HttpClient httpClient;

    public PyPiApiClient(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, DefaultBaseUrl);
    }

    /// <summary>
    /// The index's root, ending in '/'.
    /// </summary>
    public Uri BaseUrl { get; }

    /// <summary>
    /// pip's arguments for this index: none for PyPI itself; another one (the stand-in) serves its
    /// wheels on a find-links page, and pip installs from there alone.
    /// </summary>
    public IReadOnlyList<string> PipIndexArgs =>
        BaseUrl == new Uri(DefaultBaseUrl + "/") ? [] : ["--no-index", "--find-links", new Uri(BaseUrl, "wheels/").ToString()];

    /// <summary>
    /// The package's released versions, newest first; none when the index does not know it.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetVersionsAsync(string packageName, CancellationToken cancellationToken = default)
    {
        using var response = await httpClient
            .GetAsync(new Uri(BaseUrl, $"pypi/{Uri.EscapeDataString(packageName)}/json"), cancellationToken)
            .ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return [];
        response.EnsureSuccessStatusCode();
        var project = await response.Content.ReadFromJsonAsync<PyPiProject>(cancellationToken).ConfigureAwait(false);
        return project?.Releases.Keys.OrderDescending(VersionComparer).ToList() ?? [];
    }

    private record PyPiProject([property: JsonPropertyName("releases")] Dictionary<string, object[]> Releases);

    /// <summary>
    /// Orders versions by their dot-separated parts, numbers as numbers ("1.10" after "1.9").
    /// </summary>
    private static readonly Comparer<string> VersionComparer = Comparer<string>.Create(
        (a, b) =>
        {
            var x = a.Split('.');
            var y = b.Split('.');
            for (var i = 0; i < Math.Min(x.Length, y.Length); i++)
            {
                var order =
                    int.TryParse(x[i], out var m) && int.TryParse(y[i], out var n)
                        ? m.CompareTo(n)
                        : string.CompareOrdinal(x[i], y[i]);
                if (order != 0)
                    return order;
            }
            return x.Length.CompareTo(y.Length);
        }
    );
}
