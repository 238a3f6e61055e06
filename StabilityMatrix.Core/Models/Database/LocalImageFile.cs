using CommunityToolkit.Mvvm.Input;

namespace StabilityMatrix.Core.Models.Database;

/// <summary>
/// What the program does for an image file that it cannot do alone: the clipboard, opening the
/// file, and asking where to export it.
/// </summary>
public interface ILocalImageFileHandler
{
    Task CopyTextAsync(string text);

    Task CopyFileAsync(string path);

    Task OpenAsync(string path);

    /// <summary>
    /// Saves the image as the format ("png", "jpeg", "webp") where the user chooses; PNG without
    /// metadata unless asked.
    /// </summary>
    Task ExportAsync(string path, string format, bool withMetadata);
}

/// <summary>
/// A generated image in the output folder, with the settings it was made with and the actions on it.
/// </summary>
public partial class LocalImageFile(string absolutePath, ILocalImageFileHandler handler)
{
    public string AbsolutePath { get; } = absolutePath;

    public string FileName => Path.GetFileName(AbsolutePath);

    public GenerationParameters? GenerationParameters { get; } = GenerationParameters.ReadFromPng(absolutePath);

    [RelayCommand]
    private Task Delete()
    {
        File.Delete(AbsolutePath);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task Copy() => handler.CopyFileAsync(AbsolutePath);

    [RelayCommand]
    private Task Open() => handler.OpenAsync(AbsolutePath);

    [RelayCommand]
    private Task ExportPngWithMetadata() => handler.ExportAsync(AbsolutePath, "png", true);

    [RelayCommand]
    private Task ExportPng() => handler.ExportAsync(AbsolutePath, "png", false);

    [RelayCommand]
    private Task ExportJpeg() => handler.ExportAsync(AbsolutePath, "jpeg", false);

    [RelayCommand]
    private Task ExportWebp() => handler.ExportAsync(AbsolutePath, "webp", false);

    [RelayCommand]
    private Task CopySeedToClipboard() => CopyText(GenerationParameters?.Seed.ToString());

    [RelayCommand]
    private Task CopyPromptToClipboard() => CopyText(GenerationParameters?.PositivePrompt);

    [RelayCommand]
    private Task CopyNegativePromptToClipboard() => CopyText(GenerationParameters?.NegativePrompt);

    [RelayCommand]
    private Task CopyModelNameToClipboard() => CopyText(GenerationParameters?.ModelName);

    [RelayCommand]
    private Task CopyModelHashToClipboard() => CopyText(GenerationParameters?.ModelHash);

    private Task CopyText(string? text) => string.IsNullOrEmpty(text) ? Task.CompletedTask : handler.CopyTextAsync(text);
}
