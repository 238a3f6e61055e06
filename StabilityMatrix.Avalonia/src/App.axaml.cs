/*
 * Starts the program: it builds the service container from ConfigureServices, merges the compiled
 * resources into the application, points the settings manager at a data folder when one is found,
 * and makes the container's MainWindow the desktop main window. When that window opens, a
 * first-start chain runs in order: the data folder dialog if no folder is set, then the
 * first-package offer, then the update check if it is enabled. Services is the static provider the
 * rest of the program resolves from, so it has to be assigned before anything reads it.
 * OfferFirstPackage can also be called later with another provider and owner window.
 */
using Avalonia;
using Avalonia.Controls;
using CompiledAvaloniaXaml;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Avalonia.ViewModels.Inference.Video;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Models.Packages.Extensions;
using StabilityMatrix.Core.Services;
using StabilityMatrix.Core.Updater;

namespace StabilityMatrix.Avalonia;

public partial class App : Application
{
    /// <summary>
    /// Assigned once in OnFrameworkInitializationCompleted. Because of the null-forgiving default,
    /// a read before that call gets null even though the type is non-nullable.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// The program's main window, which dialogs, pickers, the launcher and toasts attach to.
    /// </summary>
    public static Window? MainWindow =>
        (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    /// <summary>
    /// Loads the application's compiled XAML. Avalonia calls this before
    /// OnFrameworkInitializationCompleted, so the dictionary merged there sits beside what is
    /// loaded here.
    /// </summary>
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // The provider is built first because the resource dictionary, the settings manager and
        // the main window below are all resolved from it.
        Services = ConfigureServices().BuildServiceProvider();
        // The dictionary is built with the provider, so markup extensions inside it can reach
        // services. Merged into the application, its resources resolve from any control.
        Resources.MergedDictionaries.Add(XamlBuilders.CreateResourceDictionary(Services));
        var settingsManager = Services.GetRequiredService<ISettingsManager>();
        // When FindLibraryDir returns null, the library directory stays unset here and the
        // window's Opened handler asks for one later.
        if (SettingsManager.FindLibraryDir() is { } libraryDir)
            settingsManager.SetLibraryDir(libraryDir);
        // The callback ignores the directory it is given and applies the culture from the settings
        // manager's current Settings.
        settingsManager.RegisterOnLibraryDirSet(_ => MainSettingsViewModel.ApplyCulture(settingsManager.Settings));

        // Only a classic desktop lifetime gets a main window and the first-start chain; any other
        // lifetime just finishes initialization.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // MainWindow is registered as a singleton, so the instance set on the lifetime is the
            // same one any service gets when it resolves MainWindow.
            var mainWindow = Services.GetRequiredService<MainWindow>();
            desktop.MainWindow = mainWindow;

            // No data folder chosen yet: ask for one over the main window; then look for an update.
            mainWindow.Opened += async (_, _) =>
            {
                // After a cancel, SelectDataDirectory shuts down but this handler still goes on.
                // IsLibraryDirSet is still false then, and both later steps check it, so they do
                // nothing.
                if (!settingsManager.IsLibraryDirSet)
                    await SelectDataDirectory(desktop);
                // Passes the static provider and no owner, so the first-package dialogs attach to
                // the main window.
                await OfferFirstPackage(Services);
                // Checked again after the dialogs, since the folder may only be set by now. The
                // update check also needs CheckForUpdatesOnStart to be on.
                if (settingsManager.IsLibraryDirSet && settingsManager.Settings.CheckForUpdatesOnStart)
                    await Services.GetRequiredService<UpdateViewModel>().ShowIfUpdateAvailableAsync();
            };
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Shows the data folder dialog; the choice is remembered beside the program (portable mode's
    /// "Data" folder is found by itself). Without a choice the program ends.
    /// </summary>
    private static async Task SelectDataDirectory(IClassicDesktopStyleApplicationLifetime desktop)
    {
        // Registered as transient, so each call gets a fresh view model with no earlier selection.
        var viewModel = Services.GetRequiredService<SelectDataDirectoryViewModel>();
        // Any result other than Primary, such as closing the dialog or the secondary button,
        // counts as no choice.
        if (await viewModel.GetDialog().ShowAsync() != FAContentDialogResult.Primary)
        {
            // Shutdown ends the desktop lifetime. The awaiting Opened handler still resumes after
            // this return.
            desktop.Shutdown();
            return;
        }

        // Nothing is written in portable mode. Otherwise the chosen path replaces whatever
        // LibraryDirChoiceFile held before.
        if (!viewModel.IsPortableMode)
            await File.WriteAllTextAsync(SettingsManager.LibraryDirChoiceFile, viewModel.SelectedDirectory);
    }

    /// <summary>
    /// First start in a new data folder (no settings saved, no package): offers a package to
    /// install, and once one is installed the recommended models; the settings then saved mark the
    /// folder as set up, also when skipped.
    /// </summary>
    public static async Task OfferFirstPackage(IServiceProvider services, TopLevel? owner = null)
    {
        var settingsManager = services.GetRequiredService<ISettingsManager>();
        // There are three early returns: no library folder, at least one installed package, or a
        // settings.json already in the folder. For example, a folder with one installed package
        // returns at once, so the offer appears only in a folder that has neither.
        if (!settingsManager.IsLibraryDirSet || settingsManager.Settings.InstalledPackages.Count > 0 || settingsManager.LibraryDir.JoinFile("settings.json").Exists)
            return;
        // With no owner given, the dialogs go over the main window, which has to exist by the time
        // this runs.
        owner ??= MainWindow!;
        var chooser = services.GetRequiredService<NewOneClickInstallViewModel>();
        // Installing needs both a Primary result and a chosen package. A Primary close with
        // ChosenPackage null skips straight to the save at the end.
        if (await chooser.GetDialog().ShowAsync(owner) == FAContentDialogResult.Primary && chooser.ChosenPackage is { } package)
        {
            // Transient, so this installer starts with no earlier package or install state.
            var installer = services.GetRequiredService<OneClickInstallViewModel>();
            installer.SelectedPackage = package;
            var dialog = installer.GetDialog();
            // The handler is attached before ShowAsync, so the install starts as soon as the
            // dialog is shown and its progress appears inside the dialog.
            dialog.Opened += (_, _) => installer.InstallCommand.Execute(null);
            // The recommended models are offered only when the install dialog closes with Primary.
            if (await dialog.ShowAsync(owner) == FAContentDialogResult.Primary)
            {
                var models = services.GetRequiredService<RecommendedModelsViewModel>();
                // The download task is discarded rather than awaited, so this method returns while
                // the models are still downloading.
                if (await models.GetDialog().ShowAsync(owner) == FAContentDialogResult.Primary)
                    _ = models.DownloadSelectedAsync();
            }
        }
        // The empty transaction still saves the settings. It runs on every path past the early
        // return, whether accepted or skipped, so the offer ends for this folder either way.
        settingsManager.Transaction(_ => { });
    }

    /// <summary>
    /// The services of the program, registered one by one here (the generated AddStabilityMatrixAvalonia()
    /// names types the program does not have, and is not built).
    /// </summary>
    public static IServiceCollection ConfigureServices()
    {
        // Lifetimes matter here: a singleton is one shared instance for the whole program, and a
        // transient type is made new on every resolve, so dialogs and their view models start
        // clean each time they open.
        var services = new ServiceCollection();
        services.AddSingleton<ISettingsManager, SettingsManager>();
        // Open generic registration: INavigationService<T> resolves to one NavigationService<T>
        // for each T.
        services.AddSingleton(typeof(INavigationService<>), typeof(NavigationService<>));
        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<MainWindow>();
        services.AddSingleton<CheckpointBrowserViewModel>();
        services.AddTransient<CheckpointBrowserPage>();
        // Registered by factory, so the container picks no constructor; the client is created
        // once, on the first request.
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
        // Main settings, account, and the dialogs opened from settings (property grid, changelog, update, sign-in)
        services.AddSingleton(_ => new UpdateHelper());
        // Built by hand, with the settings manager as the only constructor argument.
        services.AddSingleton<IAccountsService>(provider => new AccountsService(provider.GetRequiredService<ISettingsManager>()));
        services.AddSingleton<MainSettingsViewModel>();
        services.AddSingleton<MainSettingsPage>();
        services.AddSingleton<AccountSettingsViewModel>();
        services.AddSingleton<AccountSettingsPage>();
        services.AddTransient<PropertyGridViewModel>();
        services.AddTransient<PropertyGridDialog>();
        services.AddTransient<ChangelogViewModel>();
        services.AddTransient<ChangelogDialog>();
        services.AddSingleton<UpdateViewModel>();
        services.AddTransient<UpdateDialog>();
        services.AddTransient<OAuthConnectViewModel>();
        services.AddTransient<OAuthConnectDialog>();
        // CivArchive browser and details pages
        services.AddSingleton(_ => new CivArchiveApiClient());
        services.AddSingleton<CivArchiveBrowserViewModel>();
        services.AddSingleton<CivArchiveBrowserPage>();
        services.AddTransient<CivArchiveDetailsPageViewModel>();
        services.AddTransient<CivArchiveDetailsPage>();
        // Local models: checkpoints page, model index, organize, categories, delete, safetensor metadata
        services.AddSingleton<IModelIndexService, ModelIndexService>();
        services.AddSingleton<ModelOrganizationService>();
        services.AddSingleton<CheckpointsPageViewModel>();
        services.AddSingleton<CheckpointsPage>();
        services.AddTransient<OrganizeModelsDialogViewModel>();
        services.AddTransient<OrganizeModelsDialog>();
        services.AddTransient<ModelCategoriesDialogViewModel>();
        services.AddTransient<ModelCategoriesDialog>();
        services.AddTransient<ConfirmDeleteDialogViewModel>();
        services.AddTransient<ConfirmDeleteDialog>();
        services.AddSingleton<SafetensorMetadataViewModel>();
        services.AddTransient<SafetensorMetadataDialog>();
        // Inference: the ComfyUI connection, the prompt queue, the inference page and its tabs
        services.AddSingleton<IInferenceClientManager, InferenceClientManager>();
        // Open generic, like the navigation service: one ServiceManager<T> for each T.
        services.AddSingleton(typeof(IServiceManager<>), typeof(ServiceManager<>));
        services.AddSingleton<IPromptQueueService, PromptQueueService>();
        services.AddSingleton<InferenceViewModel>();
        services.AddSingleton<InferencePage>();
        services.AddTransient<InferenceProjectTypePickerViewModel>();
        services.AddTransient<InferenceProjectTypePickerDialog>();
        services.AddTransient<InferenceConnectionHelpViewModel>();
        services.AddTransient<InferenceConnectionHelpDialog>();
        // Scoped: one instance per service scope. Resolved from the root provider, each is kept as
        // a single instance of the root scope.
        services.AddScoped<InferenceImageToImageViewModel>();
        services.AddScoped<InferenceImageUpscaleViewModel>();
        services.AddScoped<InferenceTextToVideoViewModel>();
        services.AddScoped<InferenceImageToVideoViewModel>();
        services.AddTransient<InferenceImageToImageView>();
        services.AddTransient<InferenceImageUpscaleView>();
        services.AddTransient<InferenceTextToVideoView>();
        services.AddTransient<InferenceImageToVideoView>();
        services.AddTransient<ImageGalleryCardViewModel>();
        services.AddTransient<ImageFolderCardViewModel>();
        services.AddTransient<SelectImageCardViewModel>();
        services.AddTransient<PromptCardViewModel>();
        services.AddTransient<ModelCardViewModel>();
        services.AddTransient<SamplerCardViewModel>();
        services.AddTransient<SeedCardViewModel>();
        services.AddTransient<UpscalerCardViewModel>();
        services.AddTransient<VideoOutputSettingsCardViewModel>();
        services.AddTransient<StackCard>();
        services.AddTransient<SelectImageCard>();
        services.AddTransient<PromptCard>();
        services.AddTransient<ImageGalleryCard>();
        services.AddTransient<ImageFolderCard>();
        services.AddTransient<IPAdapterCardViewModel>();
        services.AddTransient<LayerDiffuseCardViewModel>();
        services.AddTransient<IPAdapterCard>();
        services.AddTransient<LayerDiffuseCard>();
        // CivitAI model details page and bulk download dialog
        services.AddSingleton(_ => new CivitApiClient());
        services.AddTransient<CivitDetailsPageViewModel>();
        services.AddTransient<CivitDetailsPage>();
        services.AddSingleton<IConnectedModelActions, CivitConnectedModelActions>();
        services.AddTransient<ConfirmBulkDownloadDialogViewModel>();
        services.AddTransient<ConfirmBulkDownloadDialog>();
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
        // Python environment dialogs of an installed package
        services.AddSingleton(_ => new PyPiApiClient());
        services.AddTransient<PythonPackagesViewModel>();
        services.AddTransient<PythonPackagesDialog>();
        services.AddTransient<PythonPackageSpecifiersViewModel>();
        services.AddTransient<PythonPackageSpecifiersDialog>();
        // First start: one-click install of a package and the recommended models
        services.AddTransient<NewOneClickInstallViewModel>();
        services.AddTransient<NewOneClickInstallDialog>();
        services.AddTransient<OneClickInstallViewModel>();
        services.AddTransient<OneClickInstallDialog>();
        services.AddTransient<RecommendedModelsViewModel>();
        services.AddTransient<RecommendedModelsDialog>();
        // Package extensions: the extension browser and the workflow's required-nodes dialog
        services.AddSingleton<PackageExtensionManager>(provider => new(provider.GetRequiredService<GithubApiClient>(), provider.GetRequiredService<ISettingsManager>()));
        services.AddTransient<PackageExtensionBrowserViewModel>();
        services.AddTransient<PackageExtensionBrowserView>();
        services.AddTransient<WorkflowNodesDialogViewModel>();
        services.AddTransient<WorkflowNodesDialog>();
        // Inference dialogs: model picker, mask and annotation editors, missing model downloads
        services.AddTransient<ModelPickerDialogViewModel>();
        services.AddTransient<ModelPickerDialog>();
        services.AddTransient<DownloadMissingModelsViewModel>();
        services.AddTransient<DownloadMissingModelsDialog>();
        services.AddTransient<DownloadResourceViewModel>();
        services.AddTransient<DownloadResourceDialog>();
        services.AddTransient<PaintCanvasViewModel>();
        services.AddTransient<MaskEditorViewModel>();
        services.AddTransient<MaskEditorDialog>();
        services.AddTransient<ImageAnnotationEditorViewModel>();
        services.AddTransient<ImageAnnotationEditorDialog>();
        // Launch page and launch options
        services.AddSingleton<RunningPackageService>();
        services.AddSingleton<LaunchPageViewModel>();
        services.AddSingleton<LaunchPageView>();
        services.AddTransient<LaunchOptionsViewModel>();
        services.AddTransient<LaunchOptionsDialog>();
        // Returned unbuilt, so the caller can add or replace registrations before
        // BuildServiceProvider.
        return services;
    }
}
