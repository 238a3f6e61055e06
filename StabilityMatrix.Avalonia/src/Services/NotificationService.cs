using System.Collections.ObjectModel;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Services;

public class NotificationService(ISettingsManager settingsManager) : INotificationService
{
    private WindowNotificationManager? toasts;

    public ObservableCollection<NotificationItemViewModel> Notifications { get; } = [];

    public void Show(string title, string message, NotificationType type = NotificationType.Information) =>
        Show(title, message, type, toast: true);

    public void Show(NotificationKey key, string message, NotificationType type = NotificationType.Information)
    {
        var option = settingsManager.Settings.NotificationOptions.GetValueOrDefault(key.Value, key.DefaultOption);
        if (option != NotificationOption.None)
            Show(key.DisplayName, message, type, toast: option == NotificationOption.AppToast);
    }

    private void Show(string title, string message, NotificationType type, bool toast)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => Show(title, message, type, toast));
            return;
        }

        Notifications.Insert(0, new NotificationItemViewModel(title, message, type, item => Notifications.Remove(item)));
        if (!toast)
            return;

        if (
            toasts is null
            && App.MainWindow is { } window
        )
        {
            toasts = new WindowNotificationManager(window) { Position = NotificationPosition.BottomRight, MaxItems = 3 };
            // A manager without its template drops what it is given.
            toasts.ApplyTemplate();
        }
        toasts?.Show(new Notification(title, message, type));
    }
}
