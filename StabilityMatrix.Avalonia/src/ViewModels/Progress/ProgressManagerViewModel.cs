using System.Collections.ObjectModel;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// The program's background work: downloads and package installs, and the notifications shown.
/// </summary>
[View(typeof(ProgressManagerPage))]
public partial class ProgressManagerViewModel : PageViewModelBase
{
    private readonly INotificationService notificationService;

    public override string Title => "Progress";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Download };

    /// <summary>
    /// The open tab: 0 In Progress, 1 Notifications.
    /// </summary>
    [ObservableProperty]
    private int currentPageIndex;

    public ObservableCollection<ProgressItemViewModel> Downloads { get; } = [];

    public ObservableCollection<NotificationItemViewModel> Notifications => notificationService.Notifications;

    public IRelayCommand ClearDownloads { get; }

    public IRelayCommand MarkAllNotificationsRead { get; }

    public IRelayCommand ClearNotifications { get; }

    public ProgressManagerViewModel(ITrackedDownloadService trackedDownloadService, INotificationService notificationService)
    {
        this.notificationService = notificationService;
        ClearDownloads = new RelayCommand(() =>
        {
            // The list is copied first, because removing from Downloads while enumerating it would
            // throw.
            foreach (var item in Downloads.Where(d => d.IsCompleted).ToList())
                Downloads.Remove(item);
        });
        MarkAllNotificationsRead = new RelayCommand(() =>
        {
            foreach (var notification in Notifications)
                notification.IsRead = true;
        });
        // The collection is the notification service's own, so it is emptied everywhere it is
        // shown.
        ClearNotifications = new RelayCommand(Notifications.Clear);

        trackedDownloadService.DownloadAdded += (_, download) =>
        {
            // Subscribed before the item is created, so every finish raises a notification, even
            // while the page is closed.
            download.ProgressStateChanged += (_, state) => NotifyFinished(download, state);
            var item = new DownloadProgressItemViewModel(download);
            // Downloads is bound to the view, and the event may come from another thread.
            Dispatcher.UIThread.Post(() => Downloads.Add(item));
        };
    }

    private void NotifyFinished(TrackedDownload download, ProgressState state)
    {
        // Only success and failure notify; pausing or cancelling shows nothing.
        if (state == ProgressState.Success)
            notificationService.Show(NotificationKey.DownloadCompleted, download.DownloadPath.Name, NotificationType.Success);
        else if (state == ProgressState.Failed)
            notificationService.Show(
                NotificationKey.DownloadFailed,
                $"{download.DownloadPath.Name}: {download.Exception?.Message}",
                NotificationType.Error
            );
    }
}
