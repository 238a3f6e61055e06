using System.Text.Json;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// What is known of the site model a local model file came from, saved beside the file as
/// "&lt;file name&gt;.cm-info.json" by the download that made it, and read back by the local models.
/// </summary>
public class ConnectedModelInfo
{
    public const string FileSuffix = ".cm-info.json";

    public string Source { get; set; } = "CivitAI";
    public int ModelId { get; set; }
    public int VersionId { get; set; }
    public string? ModelName { get; set; }
    public string? VersionName { get; set; }
    public string? ModelType { get; set; }
    public string? BaseModel { get; set; }
    public bool Nsfw { get; set; }
    public string[] Tags { get; set; } = [];
    public string[] TrainedWords { get; set; } = [];
    public Dictionary<string, string> Hashes { get; set; } = new();
    public string? ThumbnailUrl { get; set; }
    public DateTimeOffset ImportedAt { get; set; }

    public static string PathBeside(string modelFile) => modelFile + FileSuffix;

    public void SaveBeside(string modelFile) =>
        File.WriteAllText(PathBeside(modelFile), JsonSerializer.Serialize(this));

    public static ConnectedModelInfo? ReadBeside(string modelFile) =>
        File.Exists(PathBeside(modelFile))
            ? JsonSerializer.Deserialize<ConnectedModelInfo>(File.ReadAllText(PathBeside(modelFile)))
            : null;
}
