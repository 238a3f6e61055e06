using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Core.Models.Api.CivArchive;

/// <summary>
/// One model found by a CivArchive search, shown by its latest version.
/// </summary>
public partial class CivArchiveSearchResult : ObservableObject
{
    public int Id { get; init; }
    public int VersionId { get; init; }
    public string Name { get; init; } = "";
    public string? VersionName { get; init; }
    public string? Creator { get; init; }
    public string? ModelType { get; init; }
    public string? BaseModel { get; init; }
    public string? ImageUrl { get; init; }

    /// <summary>
    /// The SHA256 of the version's primary file, and that file's name.
    /// </summary>
    public string? Sha256 { get; init; }
    public string? FileName { get; init; }

    /// <summary>
    /// The site the model was archived from.
    /// </summary>
    public string? Source { get; init; }
    public bool IsNsfw { get; init; }

    /// <summary>
    /// True when the model is gone from the site it was archived from.
    /// </summary>
    public bool IsDeleted { get; init; }
    public long DownloadCount { get; init; }
    public DateTimeOffset CreatedAt { get; init; }

    [JsonIgnore]
    public bool HasModelType => !string.IsNullOrEmpty(ModelType);

    /// <summary>
    /// Whether the primary file is in one of the data folder's model folders.
    /// </summary>
    [JsonIgnore]
    [ObservableProperty]
    public partial bool IsInstalled { get; set; }
}
