using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// What a local model's card asks of the site its connected model came from (the CivitAI details
/// page and client join here when registered). Without one, the card shows the saved info itself
/// and cannot check for updates.
/// </summary>
public interface IConnectedModelActions
{
    /// <summary>
    /// Opens the page of the file's connected site model.
    /// </summary>
    Task ShowConnectedModelAsync(LocalModelFile model);

    /// <summary>
    /// The name of a newer version of the connected model than the file's, or null when it is the newest.
    /// </summary>
    Task<string?> FindNewerVersionAsync(LocalModelFile model);
}
