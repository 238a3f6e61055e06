namespace StabilityMatrix.Core.Models;

/// <summary>
/// A model file in the data folder's Models folders, with what is saved beside it: the connected
/// site model's info and a preview image ("&lt;name&gt;.preview.png" or .jpg/.jpeg/.webp).
/// </summary>
public class LocalModelFile
{
    public static readonly string[] ModelExtensions =
        [".safetensors", ".ckpt", ".pt", ".pth", ".bin", ".gguf", ".onnx", ".sft"];

    public static readonly string[] PreviewExtensions = [".png", ".jpg", ".jpeg", ".webp"];

    public required string FullPath { get; init; }

    /// <summary>
    /// The path below the Models folder, with '/' between folders.
    /// </summary>
    public required string RelativePath { get; init; }

    public SharedFolderType FolderType { get; init; }

    public ConnectedModelInfo? ConnectedModelInfo { get; init; }

    public string FileName => Path.GetFileName(FullPath);

    public string DisplayName => ConnectedModelInfo?.ModelName ?? Path.GetFileNameWithoutExtension(FullPath);

    public string? PreviewImagePath => PreviewPaths(FullPath).FirstOrDefault(File.Exists);

    /// <summary>
    /// The files kept beside the model that belong to it and go where it goes.
    /// </summary>
    public IEnumerable<string> SidecarPaths =>
        PreviewPaths(FullPath).Append(ConnectedModelInfo.PathBeside(FullPath)).Where(File.Exists);

    public static IEnumerable<string> PreviewPaths(string modelFile) =>
        PreviewExtensions.Select(ext => Path.ChangeExtension(modelFile, ".preview" + ext));
}
