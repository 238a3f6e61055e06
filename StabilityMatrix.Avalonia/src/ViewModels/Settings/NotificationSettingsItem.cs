using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// One kind of notification and how it is shown; a change is saved in the settings.
/// </summary>
public class NotificationSettingsItem(ISettingsManager settingsManager, NotificationKey key) : ObservableObject
{
    public static IReadOnlyList<NotificationOption> AvailableOptions { get; } = Enum.GetValues<NotificationOption>();

    public string Title => key.DisplayName;

    public NotificationOption Option
    {
        get => settingsManager.Settings.NotificationOptions.GetValueOrDefault(key.Value, key.DefaultOption);
        set
        {
            if (value == Option)
                return;
            settingsManager.Transaction(s => s.NotificationOptions[key.Value] = value);
            OnPropertyChanged();
        }
    }
}
