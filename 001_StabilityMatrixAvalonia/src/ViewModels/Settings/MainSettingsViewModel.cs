using System.Globalization;
using System.Text.Json;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Languages;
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
    private static readonly CultureInfo SystemCulture = CultureInfo.CurrentCulture;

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
            _ => SystemCulture,
        };

    /// <summary>
    /// Sets the program's language (the texts shown from now on) and the culture of its numbers.
    /// </summary>
    public static void ApplyCulture(Core.Models.Settings.Settings settings)
    {
        if (settings.Language is { } language)
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = Resources.Culture =
                CultureInfo.GetCultureInfo(language);
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = GetNumberCulture(settings.NumberFormatMode);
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
        ApplyCulture(settingsManager.Settings);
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
    private async Task CheckForUpdates()
    {
        var update = services.GetRequiredService<UpdateViewModel>();
        if (await update.CheckForUpdateAsync())
        {
            await update.GetDialog().ShowAsync(App.MainWindow);
            return;
        }
        var dialog = new FAContentDialog
        {
            Title = "No update found",
            Content = $"No newer version than {update.CurrentVersionText} was found.",
            CloseButtonText = Resources.Action_Close,
        };
        await dialog.ShowAsync(App.MainWindow);
    }
}
