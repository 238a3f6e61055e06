using Avalonia;
using Avalonia.Controls;
using CompiledAvaloniaXaml;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia;

public partial class App : Application
{
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// The program's main window, which dialogs, pickers, the launcher and toasts attach to.
    /// </summary>
    public static Window? MainWindow =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        Services = ConfigureServices().BuildServiceProvider();
        Resources.MergedDictionaries.Add(XamlBuilders.CreateResourceDictionary(Services));
        var settingsManager = Services.GetRequiredService<ISettingsManager>();
        if (SettingsManager.FindLibraryDir() is { } libraryDir)
            settingsManager.SetLibraryDir(libraryDir);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindow = Services.GetRequiredService<MainWindow>();
            desktop.MainWindow = mainWindow;

            // No data folder chosen yet: ask for one over the main window.
            if (!settingsManager.IsLibraryDirSet)
                mainWindow.Opened += async (_, _) => await SelectDataDirectory(desktop);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Shows the data folder dialog; the choice is remembered beside the program (portable mode's
    /// "Data" folder is found by itself). Without a choice the program ends.
    /// </summary>
    private static async Task SelectDataDirectory(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var viewModel = Services.GetRequiredService<SelectDataDirectoryViewModel>();
        if (await viewModel.GetDialog().ShowAsync() != FAContentDialogResult.Primary)
        {
            desktop.Shutdown();
            return;
        }

        if (!viewModel.IsPortableMode)
            await File.WriteAllTextAsync(SettingsManager.LibraryDirChoiceFile, viewModel.SelectedDirectory);
    }

    /// <summary>
    /// The services of the program. Until every type that AddStabilityMatrixAvalonia() names
    /// exists, the parts that build are registered here.
    /// </summary>
    public static IServiceCollection ConfigureServices()
    {
        var services = new ServiceCollection();
        services.AddSingleton<ISettingsManager, SettingsManager>();
        services.AddSingleton(typeof(INavigationService<>), typeof(NavigationService<>));
        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<MainWindow>();
        services.AddSingleton<CheckpointBrowserViewModel>();
        services.AddTransient<CheckpointBrowserPage>();
        services.AddSingleton(_ => new HuggingFaceApiClient());
        services.AddSingleton<HuggingFacePageViewModel>();
        services.AddSingleton<HuggingFacePage>();
        services.AddSingleton(_ => new OpenModelDbApiClient());
        services.AddSingleton<OpenModelDbBrowserViewModel>();
        services.AddSingleton<OpenModelDbBrowserPage>();
        services.AddTransient<OpenModelDbModelDetailsViewModel>();
        services.AddTransient<OpenModelDbModelDetailsDialog>();
        services.AddSingleton<ITrackedDownloadService, TrackedDownloadService>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<ProgressManagerViewModel>();
        services.AddSingleton<ProgressManagerPage>();
        services.AddSingleton<InstalledWorkflowsViewModel>();
        services.AddSingleton<InstalledWorkflowsPage>();
        services.AddTransient<WorkflowMetadataEditorViewModel>();
        services.AddTransient<WorkflowMetadataEditorDialog>();
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<SettingsPage>();
        services.AddSingleton<InferenceSettingsViewModel>();
        services.AddSingleton<InferenceSettingsPage>();
        services.AddSingleton<NotificationSettingsViewModel>();
        services.AddSingleton<NotificationSettingsPage>();
        services.AddTransient<SelectDataDirectoryViewModel>();
        services.AddTransient<SelectDataDirectoryDialog>();
        // Package manager: packages, GitHub, install steps
        services.AddSingleton(_ => new GithubApiClient());
        services.AddSingleton<IPackageFactory, PackageFactory>();
        services.AddSingleton<PackageInstaller>();
        services.AddSingleton<PackageManagerViewModel>();
        services.AddSingleton<PackageManagerPage>();
        services.AddSingleton<MainPackageManagerViewModel>();
        services.AddSingleton<MainPackageManagerView>();
        services.AddTransient<PackageCardViewModel>();
        services.AddTransient<PackageInstallBrowserViewModel>();
        services.AddSingleton<PackageInstallBrowserView>();
        services.AddTransient<PackageInstallDetailView>();
        services.AddTransient<PackageImportViewModel>();
        services.AddTransient<PackageImportDialog>();
        services.AddTransient<ConfirmPackageDeleteDialogViewModel>();
        services.AddTransient<ConfirmPackageDeleteDialog>();
        // Launch page and launch options
        services.AddSingleton<RunningPackageService>();
        services.AddSingleton<LaunchPageViewModel>();
        services.AddSingleton<LaunchPageView>();
        services.AddTransient<LaunchOptionsViewModel>();
        services.AddTransient<LaunchOptionsDialog>();
        return services;
    }
}
