using System.Text.Json.Serialization;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// A package installed (or imported) into the data folder, kept in settings.json.
/// </summary>
public class InstalledPackage
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// The name the user gave it, also its folder's name.
    /// </summary>
    public string DisplayName { get; set; } = "";

    /// <summary>
    /// The <see cref="Packages.BasePackage.Name"/> of its kind of package.
    /// </summary>
    public string PackageName { get; set; } = "";

    /// <summary>
    /// Its folder, relative to the data folder ("Packages/&lt;DisplayName&gt;").
    /// </summary>
    public string LibraryPath { get; set; } = "";

    /// <summary>
    /// Its folder's absolute path, set from the data folder when the settings are read.
    /// </summary>
    [JsonIgnore]
    public string FullPath { get; set; } = "";

    public InstalledPackageVersion Version { get; set; } = new();

    public SharedFolderMethod PreferredSharedFolderMethod { get; set; } = SharedFolderMethod.Symlink;

    public DateTimeOffset? InstalledDate { get; set; }

    public List<LaunchOption> LaunchArgs { get; set; } = [];

    public List<PipPackageSpecifierOverride> PipOverrides { get; set; } = [];
}

/// <summary>
/// The version a package is at: a release tag, or a branch at a commit.
/// </summary>
public class InstalledPackageVersion
{
    public string? InstalledReleaseVersion { get; set; }

    public string? InstalledBranch { get; set; }

    public string? InstalledCommitSha { get; set; }

    [JsonIgnore]
    public bool IsReleaseMode => !string.IsNullOrEmpty(InstalledReleaseVersion);

    [JsonIgnore]
    public string DisplayVersion =>
        IsReleaseMode
            ? InstalledReleaseVersion!
            : InstalledCommitSha is { Length: > 0 } sha ? $"{InstalledBranch}@{sha[..Math.Min(7, sha.Length)]}" : InstalledBranch ?? "";
}
