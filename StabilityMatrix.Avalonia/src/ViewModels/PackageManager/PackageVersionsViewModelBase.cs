using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Database;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// Choosing a package's version from GitHub: a release, or a branch and one of its commits; and
/// the Python its environment is made with.
/// </summary>
public abstract partial class PackageVersionsViewModelBase(GithubApiClient githubApi) : ContentDialogViewModelBase
{
    [ObservableProperty]
    private bool isReleaseMode;

    [ObservableProperty]
    private bool isReleaseModeAvailable = true;

    /// <summary>
    /// Branches are always offered; only releases can be missing.
    /// </summary>
    public bool IsBranchModeAvailable => true;

    [ObservableProperty]
    private IReadOnlyList<PackageVersion> availableVersions = [];

    [ObservableProperty]
    private PackageVersion? selectedVersion;

    [ObservableProperty]
    private IReadOnlyList<GitCommit> availableCommits = [];

    [ObservableProperty]
    private GitCommit? selectedCommit;

    [ObservableProperty]
    private IReadOnlyList<UvPythonInfo> availablePythonVersions = [];

    [ObservableProperty]
    private UvPythonInfo? selectedPythonVersion;

    public string ReleaseTooltipText => IsReleaseModeAvailable ? "" : "This package has no releases";

    /// <summary>
    /// The package whose versions are listed.
    /// </summary>
    protected abstract BasePackage? VersionsPackage { get; }

    private IReadOnlyList<PackageVersion> releases = [];
    private IReadOnlyList<PackageVersion> branches = [];

    /// <summary>
    /// Reads the package's releases and branches (releases first when it has any) and the Python.
    /// </summary>
    public async Task LoadVersions()
    {
        if (VersionsPackage is not { } package)
            return;
        // Both lists are fetched before the mode is set, because the mode handler picks from them.
        releases = await githubApi.GetAllReleases(package.Author, package.Repository);
        branches = await githubApi.GetAllBranches(package.Author, package.Repository);
        IsReleaseModeAvailable = releases.Count > 0;
        OnPropertyChanged(nameof(ReleaseTooltipText));
        // Setting IsReleaseMode to its current value raises no change. In that case the handler is
        // called directly, so the versions still fill; for example, with no releases and the mode
        // already false, the branches are listed.
        if (IsReleaseMode == IsReleaseModeAvailable)
            OnIsReleaseModeChanged(IsReleaseMode);
        IsReleaseMode = IsReleaseModeAvailable;
        // Only the base Python is offered; the list is empty when none is found.
        AvailablePythonVersions = await PyVenvRunner.GetBasePythonInfo() is { } python ? [python] : [];
        SelectedPythonVersion = AvailablePythonVersions.FirstOrDefault();
    }

    partial void OnIsReleaseModeChanged(bool value)
    {
        AvailableVersions = value ? releases : branches;
        // A "main" entry is preferred, else the first; null when the list is empty.
        SelectedVersion = AvailableVersions.FirstOrDefault(v => v.TagName == "main") ?? AvailableVersions.FirstOrDefault();
    }

    /// <summary>
    /// Started without awaiting; LoadCommits itself drops replies for a version no longer selected.
    /// </summary>
    partial void OnSelectedVersionChanged(PackageVersion? value) => _ = LoadCommits(value);

    private async Task LoadCommits(PackageVersion? version)
    {
        // Cleared first, so old commits never show while loading or in release mode.
        AvailableCommits = [];
        if (IsReleaseMode || version is null || VersionsPackage is not { } package)
            return;
        var commits = await githubApi.GetAllCommits(package.Author, package.Repository, version.TagName);
        // A reply that arrives after another version was chosen is dropped.
        if (SelectedVersion == version)
        {
            AvailableCommits = commits;
            SelectedCommit = commits.FirstOrDefault();
        }
    }

    /// <summary>
    /// The chosen version as the installed package keeps it.
    /// </summary>
    protected InstalledPackageVersion ChosenVersion(string? commitSha = null) =>
        IsReleaseMode
            ? new InstalledPackageVersion { InstalledReleaseVersion = SelectedVersion?.TagName }
            : new InstalledPackageVersion { InstalledBranch = SelectedVersion?.TagName, InstalledCommitSha = commitSha ?? SelectedCommit?.Sha };
}
