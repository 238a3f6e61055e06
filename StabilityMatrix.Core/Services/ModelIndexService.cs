/*
 * Keeps an in-memory index of the model files under the data folder's Models folder, with the
 * categories and archived paths saved as JSON beside it. Models is scanned lazily on first read;
 * Refresh rescans and also reloads Categories and ArchivedModels, so those two stay empty until
 * Models is read or Refresh is called. Hashes are computed in the background and cached per file
 * version. MoveModel and SetArchived rewrite the relative paths kept in the categories and the
 * archived set, then save them. Every path hangs off the settings manager's data folder, which
 * must be set before any member is used.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Services;

public class ModelIndexService(ISettingsManager settingsManager) : IModelIndexService
{
    /// <summary>
    /// The key is full path, length and last write time, so an edited file is hashed again; storing
    /// the Task lets callers asking about the same version share one computation.
    /// </summary>
    private readonly ConcurrentDictionary<(string, long, DateTime), Task<ModelHashes>> hashes = new();

    public DirectoryPath ModelsDir => settingsManager.LibraryDir.JoinDir("Models");

    private string CategoriesFile => Path.Combine(settingsManager.LibraryDir, "model-categories.json");

    private string ArchivedFile => Path.Combine(settingsManager.LibraryDir, "archived-models.json");

    public IReadOnlySet<string> ArchivedModels { get; private set; } = new HashSet<string>();

    private IReadOnlyList<LocalModelFile>? models;

    /// <summary>
    /// Read from the folders on first use, so the index is right before anything refreshes it.
    /// </summary>
    public IReadOnlyList<LocalModelFile> Models
    {
        get
        {
            if (models is null)
                Refresh();
            // Refresh always assigns models, so it is non-null here.
            return models!;
        }
        private set => models = value;
    }

    public IReadOnlyList<ModelCategory> Categories { get; private set; } = [];

    public event EventHandler? ModelIndexChanged;

    public void Refresh()
    {
        // Creating the folder keeps the recursive enumeration from throwing on a fresh data
        // folder.
        ModelsDir.Create();
        Models = Directory
            .EnumerateFiles(ModelsDir, "*", SearchOption.AllDirectories)
            .Where(file => LocalModelFile.ModelExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
            .Select(file =>
            {
                // Example: Models/Lora/sub/x.safetensors gives the relative path
                // "Lora/sub/x.safetensors" and the folder "Lora"; a file directly in Models gives
                // "" and so the None folder type.
                var relative = Path.GetRelativePath(ModelsDir, file).Replace(Path.DirectorySeparatorChar, '/');
                var folder = relative.Contains('/') ? relative[..relative.IndexOf('/')] : "";
                return new LocalModelFile
                {
                    FullPath = file,
                    RelativePath = relative,
                    FolderType = Enum.TryParse<SharedFolderType>(folder, out var type) ? type : SharedFolderType.None,
                    ConnectedModelInfo = ReadConnectedModelInfo(file),
                };
            })
            .OrderBy(model => model.FolderType)
            .ThenBy(model => model.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // A file holding JSON null gives an empty list rather than null.
        Categories = File.Exists(CategoriesFile)
            ? JsonSerializer.Deserialize<List<ModelCategory>>(File.ReadAllText(CategoriesFile)) ?? []
            : [];
        ArchivedModels = File.Exists(ArchivedFile)
            ? JsonSerializer.Deserialize<HashSet<string>>(File.ReadAllText(ArchivedFile)) ?? []
            : new HashSet<string>();
        // Raised on the calling thread after models, categories and the archived set have all been
        // replaced.
        ModelIndexChanged?.Invoke(this, EventArgs.Empty);
    }

    private static ConnectedModelInfo? ReadConnectedModelInfo(string file)
    {
        try
        {
            // Malformed sidecar JSON yields null info instead of aborting the whole scan; other
            // exceptions still propagate.
            return ConnectedModelInfo.ReadBeside(file);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public IEnumerable<LocalModelFile> FindByFolderType(SharedFolderType type) =>
        Models.Where(model => model.FolderType == type);

    public LocalModelFile? FindByPath(string path) =>
        Models.FirstOrDefault(model => model.FullPath == Path.GetFullPath(path, ModelsDir));

    public Task<ModelHashes> GetHashesAsync(LocalModelFile model, CancellationToken cancellationToken = default)
    {
        var info = new FileInfo(model.FullPath);
        return hashes.GetOrAdd(
            (info.FullName, info.Length, info.LastWriteTimeUtc),
            _ => Task.Run(() => ComputeHashes(info.FullName), cancellationToken)
        );
    }

    private static ModelHashes ComputeHashes(string file)
    {
        using var sha256 = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        using var blake3 = Blake3.Hasher.New();
        using var stream = File.OpenRead(file);
        // 1 MiB chunks, each fed to both hashers, so the file is read only once.
        var buffer = new byte[1 << 20];
        int read;
        while ((read = stream.Read(buffer)) > 0)
        {
            sha256.AppendData(buffer, 0, read);
            blake3.Update(buffer.AsSpan(0, read));
        }
        return new ModelHashes(Convert.ToHexString(sha256.GetHashAndReset()), blake3.Finalize().ToString().ToUpperInvariant());
    }

    public void MoveModel(LocalModelFile model, string newPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(newPath)!);
        // The sidecar list is taken before the model file is moved.
        var sidecars = model.SidecarPaths.ToList();
        File.Move(model.FullPath, newPath);
        // The connected-info sidecar goes beside the new path; any other becomes <new
        // name>.preview<ext>, e.g. a.preview.png moved with b.safetensors becomes b.preview.png,
        // replacing an existing file.
        foreach (var sidecar in sidecars)
            File.Move(
                sidecar,
                sidecar.EndsWith(ConnectedModelInfo.FileSuffix)
                    ? ConnectedModelInfo.PathBeside(newPath)
                    : Path.ChangeExtension(newPath, ".preview" + Path.GetExtension(sidecar)),
                true
            );

        // Same '/'-separated relative form that Refresh builds, which is what categories and the
        // archived set store.
        var newRelative = Path.GetRelativePath(ModelsDir, newPath).Replace(Path.DirectorySeparatorChar, '/');
        foreach (var category in Categories)
            category.Models = category.Models.Select(m => m == model.RelativePath ? newRelative : m).ToList();
        // Saved even when no category held the model.
        SaveCategories(Categories);
        if (ArchivedModels.Contains(model.RelativePath))
            SaveArchived(ArchivedModels.Select(m => m == model.RelativePath ? newRelative : m));
    }

    public void SetArchived(LocalModelFile model, bool archived) =>
        SaveArchived(archived ? ArchivedModels.Append(model.RelativePath) : ArchivedModels.Where(m => m != model.RelativePath));

    private void SaveArchived(IEnumerable<string> models)
    {
        // The in-memory set is replaced before the file is written.
        ArchivedModels = models.ToHashSet();
        File.WriteAllText(ArchivedFile, JsonSerializer.Serialize(ArchivedModels));
    }

    public void SaveCategories(IEnumerable<ModelCategory> categories)
    {
        Categories = categories.ToList();
        File.WriteAllText(CategoriesFile, JsonSerializer.Serialize(Categories));
    }
}
