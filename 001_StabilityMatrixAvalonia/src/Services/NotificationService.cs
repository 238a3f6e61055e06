using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using StabilityMatrix.Avalonia.ViewModels.Progress;

namespace StabilityMatrix.Avalonia.Services;

public class NotificationService : INotificationService
{
    private WindowNotificationManager? toasts;

    public ObservableCollection<NotificationItemViewModel> Notifications { get; } = [];

    public void Show(string title, string message, NotificationType type = NotificationType.Information)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => Show(title, message, type));
            return;
        }

        Notifications.Insert(0, new NotificationItemViewModel(title, message, type, item => Notifications.Remove(item)));

        if (
            toasts is null
            && Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window }
        )
        {
            toasts = new WindowNotificationManager(window) { Position = NotificationPosition.BottomRight, MaxItems = 3 };
            // A manager without its template drops what it is given.
            toasts.ApplyTemplate();
        }
        toasts?.Show(new Notification(title, message, type));
    }
}
