using Avalonia.Controls.Notifications;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using SkiaSharp;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Core.Models.Database;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Helpers;

/// <summary>
/// An image file's actions through the main window: its clipboard, launcher and save picker.
/// </summary>
public class LocalImageFileHandler(INotificationService notificationService, ISettingsManager settingsManager) : ILocalImageFileHandler
{
    public bool UseRecycleBin => settingsManager.Settings.IsInferenceImageBrowserUseRecycleBinForDelete;

    public async Task CopyTextAsync(string text)
    {
        if (App.MainWindow?.Clipboard is { } clipboard)
            await clipboard.SetTextAsync(text);
    }

    public async Task CopyFileAsync(string path)
    {
        if (App.MainWindow is { Clipboard: { } clipboard, StorageProvider: { } storage }
            && await storage.TryGetFileFromPathAsync(path) is { } file)
        {
            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateFile(file));
            await clipboard.SetDataAsync(data);
        }
    }

    public async Task OpenAsync(string path)
    {
        if (App.MainWindow?.Launcher is { } launcher && !await launcher.LaunchFileInfoAsync(new FileInfo(path)))
            notificationService.Show("Open", $"No program opens {Path.GetFileName(path)}", NotificationType.Warning);
    }

    public async Task ExportAsync(string path, string format, bool withMetadata)
    {
        if (App.MainWindow?.StorageProvider is not { } storage)
            return;
        var extension = format == "jpeg" ? ".jpg" : "." + format;
        var target = await storage.SaveFilePickerAsync(
            new FilePickerSaveOptions { SuggestedFileName = Path.GetFileNameWithoutExtension(path) + extension, DefaultExtension = extension }
        );
        if (target is null)
            return;

        await using var output = await target.OpenWriteAsync();
        if (withMetadata)
        {
            await using var input = File.OpenRead(path);
            await input.CopyToAsync(output);
            return;
        }
        using var bitmap = SKBitmap.Decode(path);
        var encoded = format switch { "jpeg" => SKEncodedImageFormat.Jpeg, "webp" => SKEncodedImageFormat.Webp, _ => SKEncodedImageFormat.Png };
        bitmap.Encode(output, encoded, 95);
    }
}
