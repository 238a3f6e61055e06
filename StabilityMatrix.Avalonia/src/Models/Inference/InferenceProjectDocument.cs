using System.Text.Json;
using System.Text.Json.Nodes;

namespace StabilityMatrix.Avalonia.Models.Inference;

/// <summary>
/// An inference project as saved to a file or kept in the prompt queue: its type and its tab's state.
/// </summary>
public class InferenceProjectDocument
{
    public const string FileExtension = ".smproj";

    public InferenceProjectType ProjectType { get; set; }

    public JsonObject? State { get; set; }

    public static InferenceProjectDocument Load(string path) =>
        JsonSerializer.Deserialize<InferenceProjectDocument>(File.ReadAllText(path))
        ?? throw new InvalidDataException($"{path} holds no project");

    public void Save(string path) =>
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
}
