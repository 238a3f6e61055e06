using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// The general settings: language, number format, update check at start, and links to the
/// settings' property grid, the changelog and the update check. Each change is saved.
/// </summary>
[View(typeof(MainSettingsPage))]
public partial class MainSettingsViewModel : PageViewModelBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The system's culture, kept before the first ApplyCulture changes it.
    /// </summary>
    private static CultureInfo? systemCulture;

    /// <summary>
    /// English (the texts the program is written with), then each language whose resources lie
    /// beside the program.
    /// </summary>
    public static IReadOnlyList<CultureInfo> SupportedCultures { get; } =
    [
        CultureInfo.GetCultureInfo("en-US"),
        .. Directory
            .GetDirectories(AppContext.BaseDirectory)
            .Where(dir => File.Exists(Path.Combine(dir, "StabilityMatrix.Avalonia.resources.dll")))
            .Select(dir => CultureInfo.GetCultureInfo(Path.GetFileName(dir))),
    ];

    private readonly ISettingsManager settingsManager;
    private readonly IServiceProvider services;

    public override string Title => "General";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Settings };

    public IReadOnlyList<NumberFormatMode> NumberFormatModes { get; } = Enum.GetValues<NumberFormatMode>();

    /// <summary>
    /// The language applied, which the number formats' samples follow.
    /// </summary>
    public CultureInfo AppliedLanguage => CultureInfo.CurrentUICulture;

    public IReadOnlyList<SettingsToggleItem> ToggleItems =>
        [
            new(
                settingsManager,
                "Check for updates at start",
                s => s.CheckForUpdatesOnStart,
                (s, value) => s.CheckForUpdatesOnStart = value
            ),
        ];

    public IReadOnlyList<SettingsLinkItem> LinkItems { get; }

    public MainSettingsViewModel(ISettingsManager settingsManager, IServiceProvider services)
    {
        this.settingsManager = settingsManager;
        this.services = services;
        LinkItems =
        [
            new("Edit all settings", EditSettingsCommand),
            new(Resources.Label_WhatsNew, ShowChangelogCommand),
            new("Check for updates", CheckForUpdatesCommand),
        ];
        settingsManager.RegisterOnLibraryDirSet(_ => OnPropertyChanged(string.Empty));
    }

    public CultureInfo SelectedLanguage
    {
        get => SupportedCultures.FirstOrDefault(c => c.Name == settingsManager.Settings.Language) ?? SupportedCultures[0];
        set
        {
            settingsManager.Transaction(s => s.Language = value.Name);
            ApplyCulture(settingsManager.Settings);
            OnPropertyChanged();
            OnPropertyChanged(nameof(AppliedLanguage));
        }
    }

    public NumberFormatMode SelectedNumberFormatMode
    {
        get => settingsManager.Settings.NumberFormatMode;
        set
        {
            settingsManager.Transaction(s => s.NumberFormatMode = value);
            ApplyCulture(settingsManager.Settings);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The culture that formats numbers and dates in a number format mode.
    /// </summary>
    public static CultureInfo GetNumberCulture(NumberFormatMode mode) =>
        mode switch
        {
            NumberFormatMode.CurrentCulture => CultureInfo.CurrentUICulture,
            NumberFormatMode.InvariantCulture => CultureInfo.InvariantCulture,
            _ => systemCulture ?? CultureInfo.CurrentCulture,
        };

    /// <summary>
    /// Sets the program's language (the texts shown from now on) and the culture of its numbers.
    /// A language that is no culture is logged and not applied: false.
    /// </summary>
    public static bool ApplyCulture(Core.Models.Settings.Settings settings)
    {
        systemCulture ??= CultureInfo.CurrentCulture;
        var applied = true;
        try
        {
            if (settings.Language is { } language)
                CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = Resources.Culture =
                    CultureInfo.GetCultureInfo(language);
        }
        catch (CultureNotFoundException e)
        {
            Logger.Warn(e, "Unknown language {Language} not applied", settings.Language);
            applied = false;
        }
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = GetNumberCulture(settings.NumberFormatMode);
        return applied;
    }

    /// <summary>
    /// Edits a copy of the settings in a property grid; Save keeps the changes.
    /// </summary>
    [RelayCommand]
    private async Task EditSettings(TopLevel? topLevel)
    {
        var copy = JsonSerializer.Deserialize<Core.Models.Settings.Settings>(
            JsonSerializer.Serialize(settingsManager.Settings)
        )!;
        var grid = services.GetRequiredService<PropertyGridViewModel>();
        grid.SelectedObject = copy;
        var dialog = grid.GetDialog();
        dialog.Title = "Settings";
        dialog.PrimaryButtonText = Resources.Action_Save;
        dialog.CloseButtonText = Resources.Action_Cancel;
        dialog.DefaultButton = FAContentDialogButton.Primary;
        if (await dialog.ShowAsync(topLevel ?? App.MainWindow) != FAContentDialogResult.Primary)
            return;

        settingsManager.Transaction(s =>
        {
            foreach (var property in s.GetType().GetProperties().Where(p => p.CanWrite))
                property.SetValue(s, property.GetValue(copy));
        });
        if (!ApplyCulture(settingsManager.Settings))
            services
                .GetRequiredService<INotificationService>()
                .Show("Settings", $"\"{copy.Language}\" is no known language; it was not applied.", NotificationType.Warning);
        // A culture set in an async method lasts only in its flow: set it again where the UI thread runs.
        using (ExecutionContext.SuppressFlow())
            Dispatcher.UIThread.Post(() => ApplyCulture(settingsManager.Settings));
        OnPropertyChanged(string.Empty);
    }

    [RelayCommand]
    private async Task ShowChangelog()
    {
        var dialog = services.GetRequiredService<ChangelogViewModel>().GetDialog();
        dialog.Resources["ContentDialogMaxWidth"] = 1000d;
        await dialog.ShowAsync(App.MainWindow);
    }

    [RelayCommand]
    private async Task CheckForUpdates(TopLevel? topLevel)
    {
        var update = services.GetRequiredService<UpdateViewModel>();
        var dialog = new FAContentDialog { CloseButtonText = Resources.Action_Close };
        try
        {
            if (await update.CheckForUpdateAsync())
            {
                await update.GetDialog().ShowAsync(topLevel ?? App.MainWindow);
                return;
            }
            dialog.Title = "No update found";
            dialog.Content = $"No newer version than {update.CurrentVersionText} was found.";
        }
        catch (HttpRequestException e)
        {
            dialog.Title = "Update check failed";
            dialog.Content = e.Message;
        }
        await dialog.ShowAsync(topLevel ?? App.MainWindow);
    }
}
