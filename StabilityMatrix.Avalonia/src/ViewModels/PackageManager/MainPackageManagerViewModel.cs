/*
 * Builds one card view model per installed package from settings and rebuilds the whole list on
 * load and whenever the package installer reports a change. Adding a package navigates the package
 * manager's frame to the install browser; importing asks for a folder, then shows the import
 * dialog, which records the package.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls.Notifications;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// The installed packages as cards, with adding one (install browser) and importing a folder.
/// </summary>
[View(typeof(MainPackageManagerView))]
public partial class MainPackageManagerViewModel : ViewModelBase
{
    private readonly ISettingsManager settingsManager;
    private readonly IServiceProvider serviceProvider;
    private readonly INavigationService<PackageManagerViewModel> navigationService;
    private readonly INotificationService notificationService;

    public ObservableCollection<PackageCardViewModel> Packages { get; } = [];

    public MainPackageManagerViewModel(
        ISettingsManager settingsManager,
        PackageInstaller packageInstaller,
        IServiceProvider serviceProvider,
        INavigationService<PackageManagerViewModel> navigationService,
        INotificationService notificationService
    )
    {
        this.notificationService = notificationService;
        this.settingsManager = settingsManager;
        this.serviceProvider = serviceProvider;
        this.navigationService = navigationService;
        // The installer's notice only posts Refresh to the UI thread, since Refresh rebuilds the
        // bound collection.
        packageInstaller.InstalledPackagesChanged += (_, _) => Dispatcher.UIThread.Post(Refresh);
    }

    public override void OnLoaded() => Refresh();

    public void Refresh()
    {
        // Cleared first, so without a library folder the page shows no cards.
        Packages.Clear();
        if (!settingsManager.IsLibraryDirSet)
            return;
        foreach (var package in settingsManager.Settings.InstalledPackages)
        {
            // A new card is resolved for each package on every refresh; cards are not reused.
            var card = serviceProvider.GetRequiredService<PackageCardViewModel>();
            card.Package = package;
            Packages.Add(card);
        }
    }

    [RelayCommand]
    private void AddPackage() => navigationService.NavigateTo<PackageInstallBrowserViewModel>();

    /// <summary>
    /// Asks for a package folder, then for its kind and version, and records it.
    /// </summary>
    [RelayCommand]
    private async Task ImportPackage()
    {
        // Without a main window there is no folder picker, so the import does nothing.
        if (App.MainWindow is not { } window)
            return;
        var folders = await window.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions
            {
                Title = "Package folder to import",
                SuggestedStartLocation = await window.StorageProvider.TryGetFolderFromPathAsync(
                    settingsManager.LibraryDir.JoinDir("Packages")
                ),
            }
        );
        // Cancelling the picker, or a folder with no local path, ends the import.
        if (folders.FirstOrDefault()?.TryGetLocalPath() is not { } path)
            return;
        var import = serviceProvider.GetRequiredService<PackageImportViewModel>();
        import.PackagePath = Path.TrimEndingDirectorySeparator(path);
        if (await import.GetDialog().ShowAsync() != FAContentDialogResult.Primary)
            return;
        try
        {
            // Only InvalidOperationException becomes an error notification; other exceptions are
            // not caught here.
            await import.Import();
        }
        catch (InvalidOperationException e)
        {
            notificationService.Show("Import failed", e.Message, NotificationType.Error);
        }
    }
}
