namespace StabilityMatrix.Core.Models.Api.Account;

/// <summary>
/// A device sign-in under way: the user opens <see cref="VerificationUrl"/> and the program asks
/// every <see cref="Interval"/> seconds whether <see cref="DeviceCode"/> is signed in.
/// </summary>
public record DeviceSignIn(string DeviceCode, Uri VerificationUrl, int Interval = 1);
