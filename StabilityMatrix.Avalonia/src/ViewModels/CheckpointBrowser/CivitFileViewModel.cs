using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Models.Api;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// A file of a CivitAI model version, and whether it is in the models folders.
/// </summary>
public partial class CivitFileViewModel(CivitModelVersion version, CivitFile file) : ObservableObject
{
    public CivitModelVersion Version { get; } = version;

    public CivitFile CivitFile { get; } = file;

    /// <summary>
    /// What the details card shows of the file and its version.
    /// </summary>
    public CivitFileDetails Metadata { get; } =
        new(
            version.PublishedAt,
            version.Stats.DownloadCount,
            version.Stats.ThumbsUpPercentage,
            file.Hashes.GetValueOrDefault("SHA256"),
            file.Hashes.GetValueOrDefault("BLAKE3")
        );

    [ObservableProperty]
    private bool isInstalled;
}

public record CivitFileDetails(
    DateTimeOffset? PublishedAt,
    int DownloadCount,
    double ThumbsUpPercentage,
    string? HashSha256,
    string? HashBlake3
);

/// <summary>
/// A version of a CivitAI model; installed when any of its files is in the models folders.
/// </summary>
public partial class CivitModelVersionViewModel(CivitModelVersion version) : ObservableObject
{
    public CivitModelVersion ModelVersion { get; } = version;

    [ObservableProperty]
    private bool isInstalled;
}
