using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// An on/off setting as a row of the main settings page; a change is saved in the settings.
/// </summary>
public class SettingsToggleItem(
    ISettingsManager settingsManager,
    string header,
    Func<Core.Models.Settings.Settings, bool> get,
    Action<Core.Models.Settings.Settings, bool> set
) : ObservableObject
{
    public string Header => header;

    public bool IsChecked
    {
        get => get(settingsManager.Settings);
        set
        {
            if (value == IsChecked)
                return;
            settingsManager.Transaction(s => set(s, value));
            OnPropertyChanged();
        }
    }
}
