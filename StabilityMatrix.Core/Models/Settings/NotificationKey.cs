namespace StabilityMatrix.Core.Models.Settings;

/// <summary>
/// A kind of notification whose showing the user chooses; <see cref="Value"/> is its key in the
/// settings and <see cref="DisplayName"/> its title.
/// </summary>
public record NotificationKey(string Value, string DisplayName, NotificationOption DefaultOption = NotificationOption.AppToast)
{
    public static NotificationKey DownloadCompleted { get; } = new("Download_Completed", "Download complete");

    public static NotificationKey DownloadFailed { get; } = new("Download_Failed", "Download failed");

    public static IReadOnlyList<NotificationKey> All { get; } = [DownloadCompleted, DownloadFailed];
}
