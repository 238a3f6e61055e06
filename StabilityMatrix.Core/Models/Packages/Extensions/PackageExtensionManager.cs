using System.Net.Http.Json;
using System.Text.Json;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Core.Models.Packages.Extensions;

/// <summary>
/// A package's extensions: the extension index (a JSON file in a GitHub repository), the extensions
/// cloned with git into the package's extensions folder, and the extension packs saved in the data folder.
/// </summary>
public class PackageExtensionManager(GithubApiClient githubApi, ISettingsManager settingsManager, HttpClient? httpClient = null)
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly HttpClient httpClient = httpClient ?? new HttpClient();

    /// <summary>
    /// The folder, in a package's folder, that its extensions are cloned into.
    /// </summary>
    public const string ExtensionsFolderName = "custom_nodes";

    public Uri IndexUrl => new(githubApi.RepositoriesUrl, "samples/extension-index/raw/main/index.json");

    public DirectoryPath PacksDir => settingsManager.LibraryDir.JoinDir("ExtensionPacks");

    public static DirectoryPath GetExtensionsDir(InstalledPackage package) => new DirectoryPath(package.FullPath).JoinDir(ExtensionsFolderName);

    public async Task<IReadOnlyList<PackageExtension>> GetIndexAsync(CancellationToken cancellationToken = default) =>
        await httpClient.GetFromJsonAsync<List<PackageExtension>>(IndexUrl, SerializerOptions, cancellationToken).ConfigureAwait(false) ?? [];

    /// <summary>
    /// The git repositories in the package's extensions folder, each with its index entry (matched by
    /// repository address) or, when the index has none, one made from its folder and remote.
    /// </summary>
    public async Task<IReadOnlyList<InstalledPackageExtension>> GetInstalledExtensionsAsync(
        InstalledPackage package,
        IReadOnlyList<PackageExtension> index,
        CancellationToken cancellationToken = default
    )
    {
        var dir = GetExtensionsDir(package);
        var installed = new List<InstalledPackageExtension>();
        foreach (var folder in (dir.Exists ? Directory.GetDirectories(dir) : []).Order())
        {
            if (!Directory.Exists(Path.Combine(folder, ".git")))
                continue;
            var remote = (await Git(folder, ["remote", "get-url", "origin"], cancellationToken)).Output.Trim();
            var definition =
                index.FirstOrDefault(e => e.CloneUrl == remote || e.Reference.AbsoluteUri == remote)
                ?? new PackageExtension
                {
                    Title = Path.GetFileName(folder),
                    Reference = Uri.TryCreate(remote, UriKind.Absolute, out var uri) ? uri : new Uri(folder),
                };
            installed.Add(new InstalledPackageExtension(definition, folder, await GetVersionAsync(folder, cancellationToken)));
        }
        return installed;
    }

    /// <summary>
    /// The tag the extension is at, else its branch and commit.
    /// </summary>
    private static async Task<string> GetVersionAsync(string folder, CancellationToken cancellationToken)
    {
        var tag = await Git(folder, ["describe", "--tags", "--exact-match"], cancellationToken);
        if (tag.IsSuccess)
            return tag.Output.Trim();
        var branch = (await Git(folder, ["rev-parse", "--abbrev-ref", "HEAD"], cancellationToken)).Output.Trim();
        var sha = (await Git(folder, ["rev-parse", "--short", "HEAD"], cancellationToken)).Output.Trim();
        return $"{branch}@{sha}";
    }

    /// <summary>
    /// Clones the extension into the package's extensions folder, at the version when one is given.
    /// </summary>
    public async Task InstallExtensionAsync(InstalledPackage package, PackageExtension extension, string? version = null, CancellationToken cancellationToken = default)
    {
        var dir = GetExtensionsDir(package);
        dir.Create();
        var target = dir.JoinDir(extension.FolderName);
        (await Git(dir, ["clone", "-q", extension.CloneUrl, target], cancellationToken)).EnsureSuccess($"git clone {extension.CloneUrl}");
        if (!string.IsNullOrEmpty(version))
            await SetVersionAsync(target, version, cancellationToken);
    }

    /// <summary>
    /// Pulls the newest commits of its branch; an extension checked out at a tag goes back to the remote's default branch first.
    /// </summary>
    public async Task UpdateExtensionAsync(InstalledPackageExtension extension, CancellationToken cancellationToken = default)
    {
        var dir = extension.Directory;
        (await Git(dir, ["fetch", "-q", "--tags", "origin"], cancellationToken)).EnsureSuccess("git fetch");
        if ((await Git(dir, ["symbolic-ref", "-q", "HEAD"], cancellationToken)).IsSuccess is false)
        {
            var head = (await Git(dir, ["rev-parse", "--abbrev-ref", "origin/HEAD"], cancellationToken)).Output.Trim();
            (await Git(dir, ["checkout", "-q", head.Replace("origin/", "")], cancellationToken)).EnsureSuccess("git checkout");
        }
        (await Git(dir, ["pull", "-q", "--ff-only"], cancellationToken)).EnsureSuccess("git pull");
    }

    public Task UninstallExtensionAsync(InstalledPackageExtension extension)
    {
        foreach (var file in Directory.EnumerateFiles(extension.Directory, "*", SearchOption.AllDirectories))
            File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(extension.Directory, true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The versions it can be checked out at: its tags, newest first, then its remote's branches.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetVersionsAsync(InstalledPackageExtension extension, CancellationToken cancellationToken = default)
    {
        var tags = await Git(extension.Directory, ["tag", "--sort=-creatordate"], cancellationToken);
        var branches = await Git(extension.Directory, ["for-each-ref", "--format=%(refname:lstrip=3)", "refs/remotes/origin"], cancellationToken);
        return Lines(tags.Output).Concat(Lines(branches.Output).Where(b => b != "HEAD")).ToList();
    }

    /// <summary>
    /// Checks out a tag (detached), a branch, or a branch at a commit ("branch@sha", as versions are shown).
    /// </summary>
    public static async Task SetVersionAsync(DirectoryPath dir, string version, CancellationToken cancellationToken = default)
    {
        var (branch, sha) = version.Split('@') is [var b, var s] ? (b, s) : (version, null);
        (await Git(dir, ["checkout", "-q", branch], cancellationToken)).EnsureSuccess($"git checkout {branch}");
        if (sha is not null)
            (await Git(dir, ["reset", "-q", "--hard", sha], cancellationToken)).EnsureSuccess($"git reset {sha}");
    }

    /// <summary>
    /// The packs saved for the kind of package, by name.
    /// </summary>
    public IReadOnlyList<ExtensionPack> GetExtensionPacks(string packageName) =>
        (PacksDir.Exists ? Directory.GetFiles(PacksDir, "*.json") : [])
            .Select(file => JsonSerializer.Deserialize<ExtensionPack>(File.ReadAllText(file), SerializerOptions))
            .OfType<ExtensionPack>()
            .Where(pack => pack.PackageName == packageName)
            .OrderBy(pack => pack.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    private FilePath GetPackFile(ExtensionPack pack) => PacksDir.JoinFile(string.Concat(pack.Name.Split(Path.GetInvalidFileNameChars())) + ".json");

    public void SaveExtensionPack(ExtensionPack pack)
    {
        PacksDir.Create();
        File.WriteAllText(GetPackFile(pack), JsonSerializer.Serialize(pack, SerializerOptions));
    }

    public void DeleteExtensionPack(ExtensionPack pack) => File.Delete(GetPackFile(pack));

    /// <summary>
    /// Installs the pack's extensions that are not installed yet, each at its saved version.
    /// </summary>
    public async Task InstallExtensionPackAsync(InstalledPackage package, ExtensionPack pack, CancellationToken cancellationToken = default)
    {
        foreach (var saved in pack.Extensions)
            if (!GetExtensionsDir(package).JoinDir(saved.Extension.FolderName).Exists)
                await InstallExtensionAsync(package, saved.Extension, saved.Version, cancellationToken).ConfigureAwait(false);
    }

    private static string[] Lines(string output) => output.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private static Task<ProcessResult> Git(string dir, string[] args, CancellationToken cancellationToken) =>
        ProcessRunner.RunAsync("git", args, dir, environment: new Dictionary<string, string> { ["GIT_TERMINAL_PROMPT"] = "0" }, cancellationToken: cancellationToken);
}
