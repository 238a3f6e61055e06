using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// Installs packages into the data folder's Packages folder, imports existing folders as packages
/// and deletes them, keeping the installed-package records in the settings.
/// </summary>
public class PackageInstaller(ISettingsManager settingsManager, PyPiApiClient? pyPiApiClient = null)
{
    /// <summary>
    /// Raised after a package is installed, imported or deleted.
    /// </summary>
    public event EventHandler? InstalledPackagesChanged;

    public DirectoryPath PackagesDir => settingsManager.LibraryDir.JoinDir("Packages");

    public DirectoryPath ModelsDir => settingsManager.LibraryDir.JoinDir("Models");

    /// <summary>
    /// Whether an installed package or a folder already has this name.
    /// </summary>
    public bool IsNameTaken(string name) =>
        settingsManager.Settings.InstalledPackages.Any(p => string.Equals(p.DisplayName, name, StringComparison.OrdinalIgnoreCase))
        || PackagesDir.JoinDir(name).Exists;

    /// <summary>
    /// The install steps: clone the version into Packages/&lt;name&gt;, make its Python environment
    /// and install its requirements, link the shared model folders, then save its record.
    /// </summary>
    public async Task<InstalledPackage> Install(
        BasePackage package,
        string installName,
        InstalledPackageVersion version,
        SharedFolderMethod sharedFolderMethod = SharedFolderMethod.Symlink,
        IProgress<ProgressReport>? progress = null,
        Action<string>? onOutput = null,
        List<PipPackageSpecifierOverride>? pipOverrides = null,
        CancellationToken cancellationToken = default
    )
    {
        if (IsNameTaken(installName))
            throw new InvalidOperationException($"A package named {installName} exists already");
        var installedPackage = NewRecord(package, installName, version, sharedFolderMethod);
        installedPackage.PipOverrides = pipOverrides ?? [];
        var location = new DirectoryPath(installedPackage.FullPath);
        try
        {
            await package.DownloadPackage(location, version, progress, cancellationToken).ConfigureAwait(false);
            await package
                .InstallPackage(location, progress, onOutput, cancellationToken, installedPackage.PipOverrides, (pyPiApiClient ?? new()).PipIndexArgs)
                .ConfigureAwait(false);
            progress?.Report(new ProgressReport(0, 0, "Linking the shared model folders"));
            package.SetupModelFolders(location, ModelsDir, sharedFolderMethod);
        }
        catch
        {
            if (location.Exists)
                Directory.Delete(location, true);
            throw;
        }

        settingsManager.Transaction(s => s.InstalledPackages.Add(installedPackage));
        progress?.Report(new ProgressReport(1, 1, "Installed"));
        InstalledPackagesChanged?.Invoke(this, EventArgs.Empty);
        return installedPackage;
    }

    /// <summary>
    /// Records a package folder that is already there (under Packages) as an installed package.
    /// </summary>
    public InstalledPackage Import(BasePackage package, DirectoryPath folder, InstalledPackageVersion version)
    {
        if (settingsManager.Settings.InstalledPackages.Any(p => p.FullPath == folder.FullPath))
            throw new InvalidOperationException($"{folder} is an installed package already");
        if (folder.FullPath == PackagesDir.FullPath || !folder.Exists)
            throw new InvalidOperationException($"{folder} is not a package folder");
        var installedPackage = NewRecord(package, folder.Name, version, SharedFolderMethod.None);
        installedPackage.LibraryPath = Path.GetRelativePath(settingsManager.LibraryDir, folder);
        installedPackage.FullPath = folder.FullPath;
        settingsManager.Transaction(s => s.InstalledPackages.Add(installedPackage));
        InstalledPackagesChanged?.Invoke(this, EventArgs.Empty);
        return installedPackage;
    }

    /// <summary>
    /// Deletes the package's folder (links into the shared folders, not their files) and its record.
    /// </summary>
    public async Task Delete(InstalledPackage installedPackage)
    {
        await Task.Run(() => DeleteFolder(new DirectoryInfo(installedPackage.FullPath))).ConfigureAwait(false);
        settingsManager.Transaction(s =>
        {
            s.InstalledPackages.RemoveAll(p => p.Id == installedPackage.Id);
            if (s.ActiveInstalledPackageId == installedPackage.Id)
                s.ActiveInstalledPackageId = null;
        });
        InstalledPackagesChanged?.Invoke(this, EventArgs.Empty);
    }

    private static void DeleteFolder(DirectoryInfo folder)
    {
        if (!folder.Exists)
            return;
        var entries = folder.GetFileSystemInfos().ToLookup(e => e.LinkTarget is not null);
        foreach (var link in entries[true])
            link.Delete();
        foreach (var entry in entries[false])
        {
            if (entry is DirectoryInfo dir)
                DeleteFolder(dir);
            else
            {
                entry.Attributes = FileAttributes.Normal; // git's read-only object files
                entry.Delete();
            }
        }
        folder.Delete();
    }

    private InstalledPackage NewRecord(BasePackage package, string name, InstalledPackageVersion version, SharedFolderMethod method) =>
        new()
        {
            DisplayName = name,
            PackageName = package.Name,
            LibraryPath = Path.Combine("Packages", name),
            FullPath = PackagesDir.JoinDir(name).FullPath,
            Version = version,
            PreferredSharedFolderMethod = method,
            InstalledDate = DateTimeOffset.Now,
        };
}
