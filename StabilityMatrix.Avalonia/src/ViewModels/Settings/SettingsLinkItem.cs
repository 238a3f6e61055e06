using System.Windows.Input;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// A link of the main settings page that runs its command.
/// </summary>
public record SettingsLinkItem(string Name, ICommand Command);
