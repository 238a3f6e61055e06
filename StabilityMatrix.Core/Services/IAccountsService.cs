using StabilityMatrix.Core.Models.Api.Account;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// The program's one account, signed in on the account server through a device sign-in.
/// </summary>
public interface IAccountsService
{
    /// <summary>
    /// The connected account's name; null when none is connected.
    /// </summary>
    string? AccountName { get; }

    Task<DeviceSignIn> StartSignInAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Waits until the user has opened the sign-in's link, then keeps the account as connected.
    /// </summary>
    Task ConnectAsync(DeviceSignIn signIn, CancellationToken cancellationToken = default);

    void Disconnect();
}
