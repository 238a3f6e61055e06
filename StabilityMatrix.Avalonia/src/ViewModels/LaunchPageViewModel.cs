/*
 * Lists the installed packages from settings, keeps the chosen one as the active package in
 * settings, starts it through RunningPackageService and relays the run's events to the console and
 * to the page's flags. Launch attaches every handler and sets RunningPackage before StartReading,
 * so reading starts only once the handlers are in place. Flag changes that come from the run's
 * events are posted with Dispatcher.UIThread.Post, so bound properties change on the UI thread.
 * LaunchPackage lets other pages switch the shell to this page and launch a given package, and
 * Config edits the launch options used from the next start.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// Launches an installed package and shows its console: output, input, and its web page once it reports one.
/// </summary>
[View(typeof(Views.LaunchPageView))]
public partial class LaunchPageViewModel(
    ISettingsManager settingsManager,
    IPackageFactory packageFactory,
    RunningPackageService runningPackageService,
    IServiceProvider services
) : PageViewModelBase
{
    public override string Title => "Launch";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Play };

    public ConsoleViewModel Console { get; } = new();

    [ObservableProperty]
    private IReadOnlyList<InstalledPackage> installedPackages = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedBasePackage))]
    private InstalledPackage? selectedPackage;

    [ObservableProperty]
    private RunningPackage? runningPackage;

    [ObservableProperty]
    private bool isLaunchTeachingTipsOpen;

    [ObservableProperty]
    private bool autoScrollToEnd = true;

    [ObservableProperty]
    private bool showManualInputPrompt;

    [ObservableProperty]
    private bool showConfirmInputPrompt;

    [ObservableProperty]
    private bool showWebUiButton;

    /// <summary>
    /// Looked up by package name on every read; null when nothing is selected or the name is not
    /// known. The attribute on selectedPackage raises its change notice, so bindings read it again.
    /// </summary>
    public BasePackage? SelectedBasePackage => packageFactory.FindPackageByName(SelectedPackage?.PackageName);

    public override void OnLoaded()
    {
        // Keeps the current selection across page visits and otherwise falls back to the package
        // that settings marks as active.
        RefreshPackages(SelectedPackage?.Id ?? settingsManager.Settings.ActiveInstalledPackageId);
        // The tip opens only on a fresh page: a package is selected, nothing is running and the
        // console is empty.
        IsLaunchTeachingTipsOpen = SelectedPackage is not null && RunningPackage is null && Console.Document.TextLength == 0;
        // Subscribed on load and removed in OnUnloaded, so auto-scroll only runs while the page is
        // shown.
        Console.Written += OnConsoleWritten;
    }

    public override void OnUnloaded() => Console.Written -= OnConsoleWritten;

    // The installed packages (a new list only when they changed, so the selection box keeps its item), one selected.
    private void RefreshPackages(Guid? selectedId)
    {
        // The list is replaced only when the settings list differs item by item, so an unchanged
        // list keeps the selection box's current item.
        if (!InstalledPackages.SequenceEqual(settingsManager.Settings.InstalledPackages))
            InstalledPackages = settingsManager.Settings.InstalledPackages.ToList();
        // An id that is no longer installed (or null) falls back to the first package; with no
        // packages the selection becomes null.
        SelectedPackage = InstalledPackages.FirstOrDefault(p => p.Id == selectedId) ?? InstalledPackages.FirstOrDefault();
    }

    partial void OnSelectedPackageChanged(InstalledPackage? value)
    {
        // Writes settings only when the id actually differs, so reselecting the active package
        // starts no settings transaction; a null selection leaves the stored id as it is.
        if (value is not null && value.Id != settingsManager.Settings.ActiveInstalledPackageId)
            settingsManager.Transaction(s => s.ActiveInstalledPackageId = value.Id);
    }

    /// <summary>
    /// Starts the selected package (with the extra launch command instead of its own, if one is given).
    /// </summary>
    [RelayCommand]
    private void Launch(string? command = null)
    {
        // Closed even when the launch is refused below.
        IsLaunchTeachingTipsOpen = false;
        // Only one run per page: a second Launch while a package runs does nothing.
        if (SelectedPackage is not { } package || RunningPackage is not null)
            return;
        Console.Clear();
        ShowWebUiButton = false;
        RunningPackage running;
        try
        {
            // A failure is written to the console and RunningPackage stays null, so Launch can be
            // tried again.
            running = runningPackageService.StartPackage(package, command);
        }
        catch (Exception e)
        {
            Console.PostLine($"Could not launch {package.DisplayName}: {e.Message}");
            return;
        }
        running.OutputReceived += (_, text) => Console.Post(text);
        running.WebUrlFound += (_, _) => Dispatcher.UIThread.Post(() => ShowWebUiButton = true);
        running.ConfirmInputRequested += (_, _) => Dispatcher.UIThread.Post(() => ShowConfirmInputPrompt = true);
        running.Exited += (_, exitCode) =>
        {
            Console.PostLine($"{Environment.NewLine}{package.DisplayName} exited with code {exitCode}");
            Dispatcher.UIThread.Post(() =>
            {
                // Only clears the run this handler belongs to, so the exit of an earlier run
                // cannot clear a newer one.
                if (RunningPackage == running)
                    RunningPackage = null;
                ShowWebUiButton = false;
                ShowConfirmInputPrompt = false;
            });
        };
        RunningPackage = running;
        Console.PostLine($"Launching {package.DisplayName}...");
        // Called last, once RunningPackage is set and all handlers are attached.
        running.StartReading();
    }

    /// <summary>
    /// Shows this page in the shell, selects an installed package and launches it (a package card's
    /// Launch, the inference connection help's Launch).
    /// </summary>
    public void LaunchPackage(InstalledPackage package)
    {
        // Setting CurrentPage makes the shell navigate to this page.
        services.GetRequiredService<MainWindowViewModel>().CurrentPage = this;
        // Selects the given package; if settings no longer list it, the first installed package is
        // chosen instead.
        RefreshPackages(package.Id);
        // Goes through the command, so a package that is already running is not started again.
        LaunchCommand.Execute(null);
    }

    public void Stop() => RunningPackage?.Stop();

    public void OpenWebUi()
    {
        // Does nothing until the run has reported a web address.
        if (RunningPackage?.WebUrl is { } url)
            IOCommands.OpenUrlCommand.Execute(url);
    }

    [RelayCommand]
    private async Task SendManualInput(string? input)
    {
        if (RunningPackage is not null)
            await RunningPackage.SendInput(input ?? "");
    }

    [RelayCommand]
    private async Task SendConfirmInput(bool answer)
    {
        // The prompt is hidden even when no package is running any more.
        ShowConfirmInputPrompt = false;
        if (RunningPackage is not null)
            await RunningPackage.SendInput(answer ? "y" : "n");
    }

    /// <summary>
    /// Opens the selected package's launch options; saved ones are used from its next launch.
    /// </summary>
    [RelayCommand]
    private async Task Config()
    {
        // Needs both the installed record and its known package kind; a package whose kind is not
        // found opens no dialog.
        if (SelectedPackage is not { } package || SelectedBasePackage is not { } basePackage)
            return;
        var options = services.GetRequiredService<LaunchOptionsViewModel>();
        options.Initialize(package, basePackage);
        var dialog = options.GetDialog();
        dialog.PrimaryButtonText = "Save";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        // Only Save writes the options; Cancel or closing the dialog discards them.
        if (await dialog.ShowAsync() == FAContentDialogResult.Primary)
            options.Save();
    }

    private void OnConsoleWritten(object? sender, EventArgs e)
    {
        // Console writes request a scroll to the bottom only while auto-scroll is on.
        if (AutoScrollToEnd)
            EventManager.Instance.OnScrollToBottomRequested();
    }
}
