using System.Text.Json.Serialization;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// What a workflow file tells about itself, kept in the ComfyUI workflow's "extra" object under
/// "info": { "id", "name", "description", "url", "thumbnail", "author": { "username", "avatarUrl", "profileUrl" } }.
/// </summary>
public class WorkflowMetadata
{
    /// <summary>
    /// The workflow's id on the site it came from, if any.
    /// </summary>
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// The workflow's page on the site it came from.
    /// </summary>
    [JsonPropertyName("url")]
    public string? Url { get; set; }

    /// <summary>
    /// A URL, or a file path (relative ones from the workflow's folder), of its preview image.
    /// </summary>
    [JsonPropertyName("thumbnail")]
    public string? Thumbnail { get; set; }

    [JsonPropertyName("author")]
    public WorkflowAuthor? Author { get; set; }
}

public class WorkflowAuthor
{
    [JsonPropertyName("username")]
    public string? Username { get; set; }

    [JsonPropertyName("avatarUrl")]
    public string? AvatarUrl { get; set; }

    [JsonPropertyName("profileUrl")]
    public string? ProfileUrl { get; set; }
}
