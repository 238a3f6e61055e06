using System.Text.Json;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Services;

/// <summary>
/// Downloads of CivitAI files into the models folders, each with its connected-model info beside it,
/// and the files of a model found there again by that info.
/// </summary>
public static class CivitDownloads
{
    /// <summary>
    /// The models folder a file goes to by default: VAEs to VAE, the rest to the model type's folder.
    /// </summary>
    public static SharedFolderType FolderTypeOf(CivitModel model, CivitFile file) =>
        file.Type == "VAE" ? SharedFolderType.VAE : model.FolderType;

    public static ConnectedModelInfo ToConnectedModelInfo(CivitModel model, CivitModelVersion version, CivitFile file) =>
        new()
        {
            Source = "CivitAI",
            ModelId = model.Id,
            VersionId = version.Id,
            ModelName = model.Name,
            VersionName = version.Name,
            ModelType = model.Type,
            BaseModel = version.BaseModel,
            Nsfw = model.Nsfw,
            Tags = [.. model.Tags],
            TrainedWords = [.. version.TrainedWords],
            Hashes = new Dictionary<string, string>(file.Hashes),
            ThumbnailUrl = version.Images.FirstOrDefault()?.Url,
            ImportedAt = DateTimeOffset.Now,
        };

    /// <summary>
    /// Downloads the file into the folder through the download service (so the progress page lists
    /// it) and, once it is there, saves its connected-model info beside it. Fails or is cancelled as
    /// the download is.
    /// </summary>
    public static async Task<FilePath> DownloadCivitFileAsync(
        this ITrackedDownloadService downloadService,
        CivitModel model,
        CivitModelVersion version,
        CivitFile file,
        DirectoryPath folder
    )
    {
        var path = folder.JoinFile(file.Name);
        var download = downloadService.NewDownload(file.DownloadUrl, path);
        download.Start();
        await download.WaitForCompletion().ConfigureAwait(false);
        ToConnectedModelInfo(model, version, file).SaveBeside(path);
        return path;
    }

    /// <summary>
    /// The model files under the folder (at any depth) whose saved info names this CivitAI model.
    /// </summary>
    public static List<(FilePath File, ConnectedModelInfo Info)> FindConnectedFiles(DirectoryPath folder, int modelId)
    {
        var found = new List<(FilePath, ConnectedModelInfo)>();
        if (!folder.Exists)
            return found;
        foreach (var infoFile in Directory.EnumerateFiles(folder, "*" + ConnectedModelInfo.FileSuffix, SearchOption.AllDirectories))
        {
            var modelFile = infoFile[..^ConnectedModelInfo.FileSuffix.Length];
            try
            {
                if (File.Exists(modelFile) && ConnectedModelInfo.ReadBeside(modelFile) is { Source: "CivitAI" } info && info.ModelId == modelId)
                    found.Add((new FilePath(modelFile), info));
            }
            catch (JsonException)
            {
                // An unreadable info file connects nothing.
            }
        }
        return found;
    }
}
