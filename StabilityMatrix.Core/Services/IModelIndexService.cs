using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// The model files of the data folder's Models folders (Models/&lt;SharedFolderType&gt;/...), with the
/// connected-model info saved beside them, their hashes, and the user's model categories.
/// </summary>
public interface IModelIndexService
{
    DirectoryPath ModelsDir { get; }

    IReadOnlyList<LocalModelFile> Models { get; }

    IReadOnlyList<ModelCategory> Categories { get; }

    /// <summary>
    /// The models the user archived (paths below the Models folder), kept in the data folder.
    /// </summary>
    IReadOnlySet<string> ArchivedModels { get; }

    /// <summary>
    /// Raised after the index is read again.
    /// </summary>
    event EventHandler? ModelIndexChanged;

    /// <summary>
    /// Reads the Models folders again.
    /// </summary>
    void Refresh();

    IEnumerable<LocalModelFile> FindByFolderType(SharedFolderType type);

    LocalModelFile? FindByPath(string path);

    /// <summary>
    /// SHA256 and BLAKE3 of the file (upper-case hex), read once per file version.
    /// </summary>
    Task<ModelHashes> GetHashesAsync(LocalModelFile model, CancellationToken cancellationToken = default);

    /// <summary>
    /// Moves or renames the model file with the files beside it; its categories follow it.
    /// </summary>
    void MoveModel(LocalModelFile model, string newPath);

    /// <summary>
    /// Keeps these categories (in this order) in the data folder.
    /// </summary>
    void SaveCategories(IEnumerable<ModelCategory> categories);

    void SetArchived(LocalModelFile model, bool archived);
}

public record ModelHashes(string Sha256, string Blake3);
