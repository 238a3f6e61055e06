using System.Text.Json.Serialization;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Core.Models.Packages;

public enum PackageType
{
    Inference,
    Training,
    Legacy
}

public enum PackageDifficulty
{
    InferenceCompatible,
    ReallyRecommended,
    Recommended,
    Simple,
    Advanced
}

/// <summary>
/// A package the program offers (a Stable Diffusion program from a GitHub repository), as the
/// package data file (packages.json) describes it, with its install steps.
/// </summary>
public class BasePackage
{
    public required string Name { get; init; }

    public required string DisplayName { get; init; }

    /// <summary>
    /// The GitHub owner of its repository.
    /// </summary>
    public required string Author { get; init; }

    /// <summary>
    /// Its repository's name on GitHub.
    /// </summary>
    public required string Repository { get; init; }

    /// <summary>
    /// Its repository's page, from the GitHub client's site (set by the package factory).
    /// </summary>
    [JsonIgnore]
    public string GithubUrl { get; set; } = "";

    public PackageType Type { get; init; }

    public PackageDifficulty Difficulty { get; init; } = PackageDifficulty.Simple;

    public string Description { get; init; } = "";

    public string Blurb { get; init; } = "";

    public string? Disclaimer { get; init; }

    public string? LicenseType { get; init; }

    public string? LicenseUrl { get; init; }

    public Uri? PreviewImageUri { get; init; }

    public string ByAuthor => $"By {Author}";

    public bool IsInferenceCompatible => Type == PackageType.Inference;

    /// <summary>
    /// Whether it runs on this machine: the program detects no GPU, so on the CPU.
    /// </summary>
    public bool IsCompatible => SupportedAcceleratorDetails.Contains(TorchIndex.Cpu);

    /// <summary>
    /// The script that launches it, relative to its folder, run with its environment's Python.
    /// </summary>
    public string LaunchCommand { get; init; } = "";

    public List<string> ExtraLaunchCommands { get; init; } = [];

    public List<LaunchOptionDefinition> LaunchOptions { get; init; } = [];

    public List<TorchIndex> SupportedAcceleratorDetails { get; init; } = [];

    public IReadOnlyList<TorchIndex> AvailableTorchIndices => SupportedAcceleratorDetails;

    public List<SharedFolderMethod> AvailableSharedFolderMethods { get; init; } = [SharedFolderMethod.Symlink, SharedFolderMethod.None];

    /// <summary>
    /// Its model folders (relative to its folder) that the shared model folders stand in for.
    /// </summary>
    public Dictionary<SharedFolderType, string> SharedFolders { get; init; } = [];

    /// <summary>
    /// Its output folders, when it has any to share.
    /// </summary>
    public Dictionary<string, string>? SharedOutputFolders { get; init; }

    public string RequirementsFile { get; init; } = "requirements.txt";

    /// <summary>
    /// Clones its repository into the folder at the version: a release tag, or a branch at a commit.
    /// </summary>
    public async Task DownloadPackage(
        DirectoryPath installLocation,
        InstalledPackageVersion version,
        IProgress<ProgressReport>? progress = null,
        CancellationToken cancellationToken = default
    )
    {
        var reference = version.IsReleaseMode ? version.InstalledReleaseVersion! : version.InstalledBranch ?? "main";
        progress?.Report(new ProgressReport(0, 0, $"Cloning {GithubUrl} at {reference}"));
        (await ProcessRunner.RunAsync("git", ["clone", "--branch", reference, GithubUrl + ".git", installLocation], cancellationToken: cancellationToken).ConfigureAwait(false))
            .EnsureSuccess("git clone");
        if (!version.IsReleaseMode && !string.IsNullOrEmpty(version.InstalledCommitSha))
            (await ProcessRunner.RunAsync("git", ["reset", "--hard", version.InstalledCommitSha], installLocation, cancellationToken: cancellationToken).ConfigureAwait(false))
                .EnsureSuccess("git reset");
    }

    /// <summary>
    /// Makes its Python environment (venv in its folder) and installs its requirements with pip,
    /// the package's pip overrides applied, from no index: the requirements must be at hand
    /// (standard library only, or local files), or on the find-links page that indexArgs name.
    /// </summary>
    public async Task InstallPackage(
        DirectoryPath installLocation,
        IProgress<ProgressReport>? progress = null,
        Action<string>? onOutput = null,
        CancellationToken cancellationToken = default,
        IReadOnlyList<PipPackageSpecifierOverride>? pipOverrides = null,
        IReadOnlyList<string>? indexArgs = null
    )
    {
        var venv = new PyVenvRunner(installLocation.JoinDir("venv"));
        progress?.Report(new ProgressReport(0, 0, "Creating the Python environment"));
        await venv.Setup(onOutput, cancellationToken).ConfigureAwait(false);
        var requirementsFile = installLocation.JoinFile(RequirementsFile);
        var requirements = PipPackageSpecifier.ApplyOverrides(
            requirementsFile.Exists ? await File.ReadAllLinesAsync(requirementsFile, cancellationToken).ConfigureAwait(false) : [],
            pipOverrides ?? []
        );
        if (requirements.Count > 0)
        {
            progress?.Report(new ProgressReport(0, 0, "Installing the requirements"));
            await venv.PipInstall([.. indexArgs is { Count: > 0 } ? indexArgs : ["--no-index"], .. requirements], installLocation, onOutput, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Turns its model folders into links to the shared ones (Models/&lt;type&gt; in the data
    /// folder); files already in them move to the shared folder.
    /// </summary>
    public void SetupModelFolders(DirectoryPath installLocation, DirectoryPath modelsDir, SharedFolderMethod method)
    {
        if (method != SharedFolderMethod.Symlink)
            return;
        foreach (var (type, relativePath) in SharedFolders)
        {
            var shared = modelsDir.JoinDir(type.ToString());
            shared.Create();
            var own = installLocation.JoinDir(relativePath);
            var info = new DirectoryInfo(own);
            if (info.Exists && info.LinkTarget is null)
            {
                foreach (var file in info.GetFiles())
                    file.MoveTo(shared.JoinFile(file.Name), true);
                info.Delete(true);
            }
            else if (info.LinkTarget is not null)
                info.Delete();
            Directory.CreateDirectory(Path.GetDirectoryName(own.FullPath)!);
            Directory.CreateSymbolicLink(own, shared);
        }
    }
}
