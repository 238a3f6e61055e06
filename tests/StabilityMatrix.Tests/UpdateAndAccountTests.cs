/*
 * Tests UpdateHelper and AccountsService against the fixture's server, each built by hand with a
 * new HttpClient and base URL. The update tests check which version is offered and that its
 * archive unpacks into a folder. The account test starts a sign-in, opens the verification link
 * and then disconnects.
 */
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Services;
using StabilityMatrix.Core.Updater;

namespace StabilityMatrix.Tests;

public class UpdateAndAccountTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    private static CancellationToken Ct => TestContext.Current.CancellationToken;

    private UpdateHelper NewHelper() => new(new HttpClient(), fixture.Client.BaseUrl);

    [Fact]
    public async Task UpdateCheck_OffersANewerVersionWithItsNotes_NotTheSameOne_FailsWhenTheServerIsDown()
    {
        // Current 2.0.0 is offered 2.1.0, with notes that include its section but not the text
        // asserted absent below.
        var update = await NewHelper().CheckForUpdateAsync(new Version(2, 0, 0), Ct);

        Assert.Equal(new Version(2, 1, 0), update!.Version);
        Assert.Contains("## v2.1.0", update.ReleaseNotes);
        Assert.Contains("Downloads resume after a lost connection", update.ReleaseNotes);
        Assert.DoesNotContain("Rebuilt on Avalonia 12", update.ReleaseNotes);
        // Already on the newest version: null, not an update.
        Assert.Null(await NewHelper().CheckForUpdateAsync(new Version(2, 1, 0), Ct));
        await Assert.ThrowsAsync<HttpRequestException>(() => new UpdateHelper(new HttpClient(), new Uri("http://127.0.0.1:1")).CheckForUpdateAsync(new Version(1, 0), Ct));
    }

    [Fact]
    public async Task Install_UnpacksTheUpdateArchiveIntoTheInstallFolder()
    {
        var update = await NewHelper().CheckForUpdateAsync(new Version(1, 0), Ct);
        var installDir = Path.Combine(Path.GetTempPath(), "sm-update-" + Guid.NewGuid().ToString("N"));
        var reports = new List<ProgressReport>();

        // SyncProgress adds each report as it is made, so the list is complete once the await
        // returns.
        await NewHelper().DownloadAndInstallAsync(update!, installDir, new SyncProgress(reports.Add), Ct);

        Assert.StartsWith("Sample update", File.ReadAllText(Path.Combine(installDir, "readme.txt")));
        // The last report is at 100 percent.
        Assert.Equal(100, reports[^1].Percentage);
        Directory.Delete(installDir, true);
    }

    [Fact]
    public async Task Account_ConnectsOnceTheSignInLinkIsOpened_DisconnectForgetsIt()
    {
        var settings = new SettingsManager();
        // Its own library folder, so the account is not stored in the app's data folder.
        settings.SetLibraryDir(Path.Combine(Path.GetTempPath(), "sm-account-" + Guid.NewGuid().ToString("N")));
        var accounts = new AccountsService(settings, new HttpClient(), fixture.Client.BaseUrl);

        var signIn = await accounts.StartSignInAsync(Ct);
        var connecting = accounts.ConnectAsync(signIn, Ct);
        // Still pending after 200 ms, so connecting waits for the link to be opened rather than
        // finishing at once.
        await Task.Delay(200, Ct);
        Assert.False(connecting.IsCompleted);
        await new HttpClient().GetStringAsync(signIn.VerificationUrl, Ct); // the user opens the link
        // Bounded to 10 s, so a connect that never completes fails the test.
        await connecting.WaitAsync(TimeSpan.FromSeconds(10), Ct);

        Assert.Equal("Local user", accounts.AccountName);
        accounts.Disconnect();
        Assert.Null(accounts.AccountName);
    }

    /// <summary>
    /// Calls the callback on the reporting thread, unlike Progress&lt;T&gt;, which posts to the
    /// captured synchronization context.
    /// </summary>
    private class SyncProgress(Action<ProgressReport> report) : IProgress<ProgressReport>
    {
        public void Report(ProgressReport value) => report(value);
    }
}
