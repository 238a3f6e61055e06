/*
 * Drives package install, import and delete through the program's own services and view models,
 * with the GitHub client aimed at the fixture's base URL. Each test makes a uniquely named package
 * under the shared library folder. It then checks the result in three places: the git state of the
 * package folder, the installed-package record read back from disk, and what the UI view models
 * show. The install test goes through PackageInstallDetailViewModel, so LoadVersions must run
 * before a version is chosen. The branch and delete tests call PackageInstaller directly.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// The package manager against the GitHub stand-in's sample package, in the test run's data folder.
/// </summary>
public class PackageManagerTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// A new client on each use, pointed at the fixture's server; Sample builds its package from
    /// it.
    /// </summary>
    private GithubApiClient Github => new(new HttpClient(), fixture.Client.BaseUrl);

    private static ISettingsManager Settings => App.Services.GetRequiredService<ISettingsManager>();

    private static PackageInstaller Installer => App.Services.GetRequiredService<PackageInstaller>();

    private BasePackage Sample => new PackageFactory(Github).FindPackageByName("hello-webui")!;

    /// <summary>
    /// Eight hex characters of a new GUID, e.g. "Sample 3f2a9c1b", so packages from different tests
    /// do not clash on folder or record in the one library folder.
    /// </summary>
    private static string NewName() => "Sample " + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Runs git in dir and returns its trimmed output, after EnsureSuccess checks the run.
    /// </summary>
    private static async Task<string> Git(string dir, params string[] args) =>
        (await ProcessRunner.RunAsync("git", args, dir)).EnsureSuccess("git").Output.Trim();

    private static List<InstalledPackage> SavedPackages()
    {
        // A second SettingsManager on the same library folder loads the settings afresh, so the
        // assertions see what was written there, not the shared service's in-memory list.
        var fresh = new SettingsManager();
        fresh.SetLibraryDir(Settings.LibraryDir);
        return fresh.Settings.InstalledPackages;
    }

    [AvaloniaFact]
    public async Task InstallPage_InstallsTheChosenTag_WithEnvironmentRecordCardAndFinishedProgress_ThenTheNameIsTaken()
    {
        App.Services.GetRequiredService<PackageManagerPage>(); // the page's frame, which Install goes back in
        // Taken before installing; the same collection is checked at the end for the new card.
        var cards = App.Services.GetRequiredService<MainPackageManagerViewModel>().Packages;
        var detail = ActivatorUtilities.CreateInstance<PackageInstallDetailViewModel>(App.Services, Sample, Github);
        // Versions must be loaded before one can be selected; the sample offers release tags, so
        // release mode is on.
        await detail.LoadVersions();
        Assert.True(detail.IsReleaseMode);
        Assert.Equal(["v1.1.0", "v1.0.0"], detail.AvailableVersions.Select(v => v.TagName));
        // Index 1 is v1.0.0, the older tag, so a matching checkout shows the chosen tag was used
        // rather than the newest.
        detail.SelectedVersion = detail.AvailableVersions[1];
        var name = detail.InstallName = NewName();
        Assert.True(detail.CanInstall);

        await detail.InstallCommand.ExecuteAsync(null);

        var folder = Path.Combine(Settings.LibraryDir, "Packages", name);
        // The ^{commit} suffix peels the tag to the commit it names, which is what HEAD resolves
        // to after checkout.
        Assert.Equal(await Git(folder, "rev-parse", "v1.0.0^{commit}"), await Git(folder, "rev-parse", "HEAD"));
        // Checks the Unix venv layout, bin/python.
        Assert.True(File.Exists(Path.Combine(folder, "venv", "bin", "python")));
        var record = Assert.Single(SavedPackages(), p => p.DisplayName == name);
        // The record must carry the package name, the tag as its release version, and the full
        // folder path.
        Assert.Equal(("hello-webui", "v1.0.0", folder), (record.PackageName, record.Version.InstalledReleaseVersion, record.FullPath));
        var progress = App.Services.GetRequiredService<ProgressManagerViewModel>().Downloads.OfType<PackageInstallProgressItemViewModel>().Single(p => p.Title == name);
        // Queued UI-thread jobs are run first, so pending updates to the item land before
        // IsCompleted and the percentage are read.
        Dispatcher.UIThread.RunJobs();
        Assert.True(progress.IsCompleted);
        Assert.Equal(100, progress.Progress.Percentage);
        Assert.Contains(cards, card => card.Package!.DisplayName == name);

        // A second install of that name is blocked.
        var again = ActivatorUtilities.CreateInstance<PackageInstallDetailViewModel>(App.Services, Sample, Github);
        await again.LoadVersions();
        again.InstallName = name;
        // A name already in use sets the duplicate warning and turns CanInstall off, even with
        // versions loaded.
        Assert.True(again.ShowDuplicateWarning);
        Assert.False(again.CanInstall);
    }

    [AvaloniaFact]
    public async Task BranchMode_ChecksOutTheChosenCommit_AndLinksTheSharedModelFolder()
    {
        var commits = await Github.GetAllCommits("samples", "hello-webui", "dev");
        var chosen = commits[1]; // one before the branch's head

        // The installer is called without a view model; the version object, with a branch and a
        // sha, selects what is checked out.
        var installed = await Installer.Install(Sample, NewName(), new InstalledPackageVersion { InstalledBranch = "dev", InstalledCommitSha = chosen.Sha });

        Assert.Equal(chosen.Sha, await Git(installed.FullPath, "rev-parse", "HEAD"));
        // --abbrev-ref gives "dev", so the folder sits on the branch itself, not a detached HEAD,
        // while at the older commit.
        Assert.Equal("dev", await Git(installed.FullPath, "rev-parse", "--abbrev-ref", "HEAD"));
        // Installing creates the library's shared Models folder with its placeholder file.
        Assert.True(File.Exists(Path.Combine(Settings.LibraryDir, "Models", "StableDiffusion", "put_checkpoints_here.txt")));
        // LinkTarget is non-null only for a link, so the package's checkpoints folder points
        // elsewhere instead of holding its own files.
        Assert.NotNull(new DirectoryInfo(Path.Combine(installed.FullPath, "models", "checkpoints")).LinkTarget);
    }

    [AvaloniaFact]
    public async Task Import_RecordsTheFolderAtTheChosenBranchAndTypedCommit()
    {
        var name = NewName();
        // An empty folder directly under Packages is enough for import to record.
        var folder = Directory.CreateDirectory(Path.Combine(Settings.LibraryDir, "Packages", name)).FullName;
        var import = ActivatorUtilities.CreateInstance<PackageImportViewModel>(App.Services, Github);
        import.PackagePath = folder;
        // Loading fills AvailableVersions; turning release mode off lists branches, from which
        // "dev" is picked.
        await import.LoadVersions();
        import.IsReleaseMode = false;
        import.SelectedVersion = import.AvailableVersions.Single(v => v.TagName == "dev");
        import.CustomCommitSha = "abc1234";

        await import.Import();

        // Found by folder path; the display name comes from the folder name, and branch and commit
        // are the ones chosen.
        var record = Assert.Single(SavedPackages(), p => p.FullPath == folder);
        Assert.Equal((name, "hello-webui", "dev", "abc1234"), (record.DisplayName, record.PackageName, record.Version.InstalledBranch, record.Version.InstalledCommitSha));
        await Assert.ThrowsAsync<InvalidOperationException>(import.Import); // once only
        import.PackagePath = Path.Combine(Settings.LibraryDir, "Packages"); // not the folder of all packages
        await Assert.ThrowsAsync<InvalidOperationException>(import.Import);
    }

    [AvaloniaFact]
    public async Task Delete_OnlyOnceTheNameIsTyped_RemovesFolderAndRecordButNotSharedModels()
    {
        var installed = await Installer.Install(Sample, NewName(), new InstalledPackageVersion { InstalledReleaseVersion = "v1.1.0" });
        var confirm = App.Services.GetRequiredService<ConfirmPackageDeleteDialogViewModel>();
        confirm.Package = installed;

        // Lower-casing "Sample 3f2a9c1b" gives "sample 3f2a9c1b", which does not count as a match,
        // so Delete returns false and the folder stays.
        confirm.ConfirmPackageName = installed.DisplayName.ToLower();
        Assert.False(confirm.IsValid);
        Assert.False(await confirm.Delete());
        Assert.True(Directory.Exists(installed.FullPath));

        confirm.ConfirmPackageName = installed.DisplayName;
        // With the exact name, Delete returns true and removes the folder and record, but the
        // shared Models folder keeps its placeholder.
        Assert.True(await confirm.Delete());
        Assert.False(Directory.Exists(installed.FullPath));
        Assert.DoesNotContain(SavedPackages(), p => p.Id == installed.Id);
        Assert.True(File.Exists(Path.Combine(Settings.LibraryDir, "Models", "StableDiffusion", "put_checkpoints_here.txt")));
    }
}
