/*
 * Lists one row per notification kind in NotificationKey.All; each row reads and saves its own
 * option through the shared settings manager.
 */
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// How each kind of notification is shown.
/// </summary>
[View(typeof(NotificationSettingsPage))]
public class NotificationSettingsViewModel(ISettingsManager settingsManager) : PageViewModelBase
{
    public override string Title => "Notifications";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Alert };

    /// <summary>
    /// Built once, when the page is created. The rows follow the order of NotificationKey.All, and
    /// all of them share the constructor's settings manager.
    /// </summary>
    public IReadOnlyList<NotificationSettingsItem> Items { get; } =
        NotificationKey.All.Select(key => new NotificationSettingsItem(settingsManager, key)).ToList();
}
