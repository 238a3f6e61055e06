using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Models.Api;

/// <summary>
/// A CivitAI model with its versions, newest first, as the site's models API gives it.
/// </summary>
public record CivitModel
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }

    /// <summary>
    /// "Checkpoint", "LORA", "TextualInversion", "VAE", "Controlnet", "Upscaler", ...
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; init; } = "Other";

    [JsonPropertyName("nsfw")]
    public bool Nsfw { get; init; }

    [JsonPropertyName("tags")]
    public List<string> Tags { get; init; } = [];

    [JsonPropertyName("creator")]
    public CivitCreator? Creator { get; init; }

    [JsonPropertyName("stats")]
    public CivitStats Stats { get; init; } = new();

    [JsonPropertyName("modelVersions")]
    public List<CivitModelVersion> ModelVersions { get; init; } = [];

    /// <summary>
    /// The models folder that the model's files go to.
    /// </summary>
    [JsonIgnore]
    public SharedFolderType FolderType =>
        Type.ToLowerInvariant() switch
        {
            "checkpoint" => SharedFolderType.StableDiffusion,
            "lora" or "locon" or "dora" => SharedFolderType.Lora,
            "textualinversion" => SharedFolderType.Embeddings,
            "vae" => SharedFolderType.VAE,
            "controlnet" => SharedFolderType.ControlNet,
            "upscaler" => SharedFolderType.ESRGAN,
            _ => SharedFolderType.None
        };
}

public record CivitCreator
{
    [JsonPropertyName("username")]
    public string? Username { get; init; }

    [JsonPropertyName("image")]
    public string? Image { get; init; }
}

public record CivitStats
{
    [JsonPropertyName("downloadCount")]
    public int DownloadCount { get; init; }

    [JsonPropertyName("thumbsUpCount")]
    public int ThumbsUpCount { get; init; }

    [JsonPropertyName("thumbsDownCount")]
    public int ThumbsDownCount { get; init; }

    /// <summary>
    /// The share of the ratings that are thumbs up, 0-100.
    /// </summary>
    [JsonIgnore]
    public double ThumbsUpPercentage =>
        ThumbsUpCount + ThumbsDownCount == 0 ? 0 : Math.Round(100.0 * ThumbsUpCount / (ThumbsUpCount + ThumbsDownCount));
}

/// <summary>
/// One page of a models query, with where the next one is.
/// </summary>
public record CivitModelsPage
{
    [JsonPropertyName("items")]
    public List<CivitModel> Items { get; init; } = [];

    [JsonPropertyName("metadata")]
    public CivitPageMetadata Metadata { get; init; } = new();
}

public record CivitPageMetadata
{
    [JsonPropertyName("totalItems")]
    public int TotalItems { get; init; }

    [JsonPropertyName("currentPage")]
    public int CurrentPage { get; init; }

    [JsonPropertyName("totalPages")]
    public int TotalPages { get; init; }

    [JsonPropertyName("nextPage")]
    public string? NextPage { get; init; }
}
