using System.Collections.ObjectModel;
using Avalonia.Controls.Notifications;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Core.Models.Settings;

namespace StabilityMatrix.Avalonia.Services;

public interface INotificationService
{
    /// <summary>
    /// What was shown, newest first; the progress page lists it.
    /// </summary>
    ObservableCollection<NotificationItemViewModel> Notifications { get; }

    /// <summary>
    /// Shows a toast in the main window and adds an entry to Notifications; any thread may call.
    /// </summary>
    void Show(string title, string message, NotificationType type = NotificationType.Information);

    /// <summary>
    /// Shows a notification of the kind that the key names, titled by it, as the settings choose:
    /// a toast and an entry, only an entry, or nothing.
    /// </summary>
    void Show(NotificationKey key, string message, NotificationType type = NotificationType.Information);
}
