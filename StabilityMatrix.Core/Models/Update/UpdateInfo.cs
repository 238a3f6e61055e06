namespace StabilityMatrix.Core.Models.Update;

/// <summary>
/// A newer version on the update server: its archive and the notes of the versions it brings.
/// </summary>
public record UpdateInfo(Version Version, Uri Url, string ReleaseNotes);
