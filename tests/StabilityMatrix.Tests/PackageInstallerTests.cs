using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// The install steps against the GitHub stand-in's sample package.
/// </summary>
public class PackageInstallerTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    private GithubApiClient Github => new(new HttpClient(), fixture.Client.BaseUrl);

    private static SettingsManager NewSettingsManager()
    {
        var settingsManager = new SettingsManager();
        settingsManager.SetLibraryDir(Path.Combine(Path.GetTempPath(), "sm-packages-" + Guid.NewGuid().ToString("N")));
        return settingsManager;
    }

    private static async Task<string> Git(string dir, params string[] args) =>
        (await ProcessRunner.RunAsync("git", args, dir, cancellationToken: Ct)).EnsureSuccess("git").Output.Trim();

    [Fact]
    public async Task BranchMode_ChecksOutTheChosenCommit_DeleteRemovesFolderAndRecordButNotSharedModels()
    {
        var settingsManager = NewSettingsManager();
        var installer = new PackageInstaller(settingsManager);
        var package = new PackageFactory(Github).FindPackageByName("hello-webui")!;
        var commits = await Github.GetAllCommits(package.Author, package.Repository, "dev", cancellationToken: Ct);
        var chosen = commits[1]; // one before the branch's head

        var installed = await installer.Install(
            package,
            "Sample",
            new InstalledPackageVersion { InstalledBranch = "dev", InstalledCommitSha = chosen.Sha },
            cancellationToken: Ct
        );

        Assert.Equal(chosen.Sha, await Git(installed.FullPath, "rev-parse", "HEAD"));
        Assert.Equal("dev", await Git(installed.FullPath, "rev-parse", "--abbrev-ref", "HEAD"));
        // The package's own checkpoints folder now links to the shared one, which got its file.
        var sharedFile = installer.ModelsDir.JoinFile("StableDiffusion", "put_checkpoints_here.txt");
        Assert.True(sharedFile.Exists);
        Assert.NotNull(new DirectoryInfo(Path.Combine(installed.FullPath, "models", "checkpoints")).LinkTarget);

        await installer.Delete(installed);

        Assert.False(Directory.Exists(installed.FullPath));
        Assert.Empty(settingsManager.Settings.InstalledPackages);
        Assert.True(sharedFile.Exists);
    }
}
