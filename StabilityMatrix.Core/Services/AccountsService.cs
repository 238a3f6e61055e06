/*
 * Signs the app in to an account in two steps: StartSignInAsync gets a DeviceSignIn, and the
 * caller passes it to ConnectAsync. ConnectAsync polls with its device code until the server
 * answers, then stores the account name in settings. AccountName reads that stored name, and
 * Disconnect clears it.
 */
using System.Net;
using System.Net.Http.Json;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.Api.Account;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// Device sign-in on the account server that <see cref="BaseUrlVariable"/> names:
/// POST account/device starts one, POST account/token answers 202 until its link is opened,
/// then the account's name.
/// </summary>
public class AccountsService(ISettingsManager settingsManager, HttpClient? httpClient = null, Uri? baseUrl = null)
    : IAccountsService
{
    public const string BaseUrlVariable = "SM_ACCOUNT_URL";

    private readonly HttpClient httpClient = httpClient ?? new HttpClient();

    /// <summary>
    /// Evaluated on every request, so a missing server only throws once a request is made. It
    /// throws unless a base URL was passed in or the variable holds a non-empty value.
    /// </summary>
    private Uri BaseUrl =>
        baseUrl is not null || Environment.GetEnvironmentVariable(BaseUrlVariable) is { Length: > 0 }
            ? SiteUrl.Resolve(baseUrl, BaseUrlVariable, "")
            : throw new InvalidOperationException($"No account server is set ({BaseUrlVariable})");

    public string? AccountName => settingsManager.Settings.AccountName;

    public async Task<DeviceSignIn> StartSignInAsync(CancellationToken cancellationToken = default)
    {
        using var response = await httpClient
            .PostAsync(new Uri(BaseUrl, "account/device"), null, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<DeviceSignIn>(cancellationToken).ConfigureAwait(false))!;
    }

    public async Task ConnectAsync(DeviceSignIn signIn, CancellationToken cancellationToken = default)
    {
        while (true)
        {
            using var response = await httpClient
                .PostAsJsonAsync(new Uri(BaseUrl, "account/token"), new { signIn.DeviceCode }, cancellationToken)
                .ConfigureAwait(false);
            // An error status throws here and ends the polling. A 202 counts as success, so it
            // reaches the check below.
            response.EnsureSuccessStatusCode();
            if (response.StatusCode != HttpStatusCode.Accepted)
            {
                var account = await response.Content.ReadFromJsonAsync<AccountReply>(cancellationToken).ConfigureAwait(false);
                settingsManager.Transaction(s => s.AccountName = account!.Name);
                return;
            }
            // Waits the server's Interval between polls, e.g. 5 seconds for Interval 5. Cancelling
            // the token throws out of the loop.
            await Task.Delay(TimeSpan.FromSeconds(signIn.Interval), cancellationToken).ConfigureAwait(false);
        }
    }

    public void Disconnect() => settingsManager.Transaction(s => s.AccountName = null);

    private record AccountReply(string Name);
}
