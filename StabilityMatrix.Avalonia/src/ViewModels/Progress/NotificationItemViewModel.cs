using System.Windows.Input;
using Avalonia.Controls.Notifications;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// One entry under Notifications: unread ones show a dot in the type's colour, read ones fade.
/// </summary>
public partial class NotificationItemViewModel(
    string title,
    string message,
    NotificationType type,
    Action<NotificationItemViewModel> dismiss
) : ViewModelBase
{
    public string Title => title;

    public string Message => message;

    public NotificationType Type => type;

    /// <summary>
    /// The time this entry was created, not when its event happened.
    /// </summary>
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;

    /// <summary>
    /// The "t" format is the short time pattern of the current culture.
    /// </summary>
    public string TimestampText => Timestamp.ToString("t");

    public string? ActionText { get; init; }

    public ICommand? ActionCommand { get; init; }

    public bool HasAction => ActionCommand is not null;

    public bool HasMessage => !string.IsNullOrEmpty(Message);

    /// <summary>
    /// The preview shows only while the details are collapsed.
    /// </summary>
    public bool ShowMessagePreview => HasMessage && !IsExpanded;

    public bool ShowStatusIndicator => !IsRead;

    public double DisplayOpacity => IsRead ? 0.6 : 1;

    /// <summary>
    /// Information and any other type are blue.
    /// </summary>
    public IBrush StatusBrush =>
        Type switch
        {
            NotificationType.Success => Brushes.LimeGreen,
            NotificationType.Warning => Brushes.Orange,
            NotificationType.Error => Brushes.Red,
            _ => Brushes.DodgerBlue,
        };

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowStatusIndicator), nameof(DisplayOpacity))]
    private bool isRead;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMessagePreview))]
    private bool isExpanded;

    [RelayCommand]
    private void ToggleDetails()
    {
        // Opening or closing the details marks the entry read; nothing marks it unread again.
        IsExpanded = !IsExpanded;
        IsRead = true;
    }

    [RelayCommand]
    private void Dismiss() => dismiss(this);
}
