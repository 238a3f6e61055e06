using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Extensions;

public static class ClipboardExtensions
{
    /// <summary>
    /// Puts the file on the clipboard as a file (to paste into a folder or another program).
    /// </summary>
    public static async Task SetFileDataObjectAsync(this IClipboard clipboard, FilePath file)
    {
        if (App.MainWindow?.StorageProvider is { } storage && await storage.TryGetFileFromPathAsync(file.FullPath) is { } item)
        {
            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateFile(item));
            await clipboard.SetDataAsync(data);
        }
    }
}
