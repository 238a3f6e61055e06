using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using NLog;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Models.Update;

namespace StabilityMatrix.Core.Updater;

/// <summary>
/// Talks to the update server: its manifest (update/manifest.json: the newest version and the URL of
/// its archive, relative to the server), its changelog (update/changelog.md, a "## v1.2.3" heading
/// a version) and the archive, which it unpacks into the install folder.
/// </summary>
public partial class UpdateHelper
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The environment variable naming the update server; without it (or a base URL given) the
    /// program has no update server.
    /// </summary>
    public const string BaseUrlVariable = "SM_UPDATE_URL";

    /// <summary>
    /// The environment variable naming the folder that updates unpack into (else Update in the
    /// data folder).
    /// </summary>
    public const string InstallDirVariable = "SM_UPDATE_DIR";

    private readonly HttpClient httpClient;

    public UpdateHelper(HttpClient? httpClient = null, Uri? baseUrl = null)
    {
        this.httpClient = httpClient ?? new HttpClient();
        if (baseUrl is not null || Environment.GetEnvironmentVariable(BaseUrlVariable) is { Length: > 0 })
            BaseUrl = SiteUrl.Resolve(baseUrl, BaseUrlVariable, "");
    }

    public Uri? BaseUrl { get; }

    public Uri? ChangelogUrl => BaseUrl is null ? null : new Uri(BaseUrl, "update/changelog.md");

    /// <summary>
    /// The folder that updates unpack into: the variable's, else Update in the data folder.
    /// </summary>
    public static DirectoryPath GetInstallDir(DirectoryPath libraryDir) =>
        Environment.GetEnvironmentVariable(InstallDirVariable) is { Length: > 0 } dir
            ? new DirectoryPath(dir)
            : libraryDir.JoinDir("Update");

    /// <summary>
    /// The server's version if it is newer than the current one; null if not. When the server does
    /// not answer (or not with a manifest), an HttpRequestException.
    /// </summary>
    public async Task<UpdateInfo?> CheckForUpdateAsync(Version currentVersion, CancellationToken cancellationToken = default)
    {
        if (BaseUrl is null)
            return null;
        try
        {
            var manifest = await httpClient
                .GetFromJsonAsync<UpdateManifest>(new Uri(BaseUrl, "update/manifest.json"), cancellationToken)
                .ConfigureAwait(false);
            var version = Version.Parse(manifest!.Version);
            if (version <= currentVersion)
                return null;

            var notes = (await GetChangelogAsync(cancellationToken).ConfigureAwait(false))
                .Where(entry => entry.Version > currentVersion && entry.Version <= version)
                .Select(entry => $"## v{entry.Version}\n{entry.Markdown}");
            return new UpdateInfo(version, new Uri(BaseUrl, manifest.Url), string.Join("\n\n", notes));
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or FormatException or System.Text.Json.JsonException)
        {
            Logger.Warn(ex, "Update check failed");
            if (ex is HttpRequestException)
                throw;
            throw new HttpRequestException(ex.Message, ex);
        }
    }

    /// <summary>
    /// The release notes of each version, newest first.
    /// </summary>
    public async Task<IReadOnlyList<ChangelogEntry>> GetChangelogAsync(CancellationToken cancellationToken = default)
    {
        var text = await httpClient
            .GetStringAsync(ChangelogUrl ?? throw new InvalidOperationException($"{BaseUrlVariable} is not set"), cancellationToken)
            .ConfigureAwait(false);
        return VersionHeading()
            .Matches(text)
            .Select(match =>
            {
                var end = match.NextMatch() is { Success: true } next ? next.Index : text.Length;
                var start = match.Index + match.Length;
                return new ChangelogEntry(Version.Parse(match.Groups[1].Value), text[start..end].Trim());
            })
            .OrderByDescending(entry => entry.Version)
            .ToList();
    }

    /// <summary>
    /// Downloads the update's archive and unpacks it over the install folder.
    /// </summary>
    public async Task DownloadAndInstallAsync(
        UpdateInfo update,
        DirectoryPath installDir,
        IProgress<ProgressReport>? progress = null,
        CancellationToken cancellationToken = default
    )
    {
        var archive = Path.Combine(Path.GetTempPath(), $"update-{update.Version}-{Guid.NewGuid():N}.zip");
        try
        {
            using (var response = await httpClient
                .GetAsync(update.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? 0;
                await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                await using var file = File.Create(archive);
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    await file.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                    done += read;
                    progress?.Report(new ProgressReport(done, total));
                }
            }

            installDir.Create();
            ZipFile.ExtractToDirectory(archive, installDir, overwriteFiles: true);
        }
        finally
        {
            File.Delete(archive);
        }
    }

    private record UpdateManifest(string Version, string Url);

    [GeneratedRegex(@"^##\s+v?(\d+(?:\.\d+){1,3})\s*$", RegexOptions.Multiline)]
    private static partial Regex VersionHeading();
}
