namespace StabilityMatrix.Core.Models.Api.CivArchive;

/// <summary>
/// A CivArchive model with its versions.
/// </summary>
public class CivArchiveModel
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Type { get; init; }
    public string? Creator { get; init; }
    public string? Description { get; init; }
    public string? Source { get; init; }
    public bool Nsfw { get; init; }
    public bool IsDeleted { get; init; }
    public List<string> Tags { get; init; } = [];
    public List<CivArchiveModelVersion> Versions { get; init; } = [];

    /// <summary>
    /// The folder under the data folder's Models that models of this type go to.
    /// </summary>
    public static SharedFolderType FolderType(string? modelType) =>
        modelType switch
        {
            "Checkpoint" => SharedFolderType.StableDiffusion,
            "LORA" or "LoCon" => SharedFolderType.Lora,
            "TextualInversion" => SharedFolderType.Embeddings,
            "VAE" => SharedFolderType.VAE,
            "Controlnet" => SharedFolderType.ControlNet,
            "Upscaler" => SharedFolderType.ESRGAN,
            _ => SharedFolderType.None,
        };
}
