/*
 * Runs the inference page. Each tab is resolved from a fresh view-model scope that is tracked by
 * tab and disposed when the tab closes. Projects save a tab's type and JSON state to a file.
 * Reopening adds a tab of that type and then loads the state into it. Connection commands go to
 * the client manager, and the queue commands forward one-to-one to the prompt queue.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls.Notifications;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Extensions;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The inference page: tabs of inference projects, each in its own scope of view models, the
/// connection to ComfyUI and the prompt queue.
/// </summary>
[View(typeof(InferencePage))]
public partial class InferenceViewModel(
    IServiceManager<ViewModelBase> vmFactory,
    IServiceProvider services,
    IInferenceClientManager clientManager,
    IPromptQueueService promptQueue,
    ISettingsManager settingsManager,
    INotificationService notificationService
) : PageViewModelBase
{
    /// <summary>
    /// Each tab is linked to the scope its view models came from. AddTab adds the entry and
    /// CloseTab removes and disposes it, so a tab's cards live exactly as long as the tab.
    /// </summary>
    private readonly Dictionary<InferenceGenerationViewModelBase, IServiceManagerScope<ViewModelBase>> scopes = [];

    public override string Title => "Inference";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Image };

    public IInferenceClientManager ClientManager { get; } = clientManager;

    public IPromptQueueService PromptQueue { get; } = promptQueue;

    public ObservableCollection<InferenceGenerationViewModelBase> Tabs { get; } = [];

    [ObservableProperty]
    private InferenceGenerationViewModelBase? selectedTab;

    /// <summary>
    /// Read from settings on each access. AddNewTab raises its change after the dialog closes, so
    /// bindings read it again.
    /// </summary>
    public bool IsCompactNewTabMenuEnabled => settingsManager.Settings.IsCompactNewTabMenuEnabled;

    /// <summary>
    /// Every value of the enum is offered as a tab type.
    /// </summary>
    public IReadOnlyList<InferenceProjectType> ProjectTypes { get; } = Enum.GetValues<InferenceProjectType>();

    /// <summary>
    /// Opens a new tab of the type, with fresh view models of its own.
    /// </summary>
    public InferenceGenerationViewModelBase AddTab(InferenceProjectType type)
    {
        var scope = vmFactory.CreateScope();
        // The project type is mapped to its view model type, and that type is resolved inside the
        // new scope, so the tab gets its own card instances.
        var tab = (InferenceGenerationViewModelBase)scope.ServiceManager.Get(type.ToViewModelType()!);
        // Recorded before the tab is shown, so CloseTab can always find the scope to dispose.
        scopes[tab] = scope;
        Tabs.Add(tab);
        SelectedTab = tab;
        return tab;
    }

    [RelayCommand]
    private void AddTabOfType(InferenceProjectType type) => AddTab(type);

    /// <summary>
    /// Asks for the new tab's type (or, with the compact menu, the page's menu offers them).
    /// </summary>
    [RelayCommand]
    private async Task AddNewTab()
    {
        var picker = services.GetRequiredService<InferenceProjectTypePickerViewModel>();
        var dialog = picker.GetDialog();
        dialog.Title = "New tab";
        dialog.CloseButtonText = "Cancel";
        // The dialog's result is not checked. A tab opens only if the picker ended with a type
        // selected.
        await dialog.ShowAsync();
        if (picker.SelectedProjectType is { } type)
            AddTab(type);
        OnPropertyChanged(nameof(IsCompactNewTabMenuEnabled));
    }

    [RelayCommand]
    private void CloseTab(InferenceGenerationViewModelBase tab)
    {
        Tabs.Remove(tab);
        // Tabs with no recorded scope are just removed, and nothing is disposed for them.
        if (scopes.Remove(tab, out var scope))
            scope.Dispose();
    }

    public void SaveProject(InferenceGenerationViewModelBase tab, string path) =>
        new InferenceProjectDocument { ProjectType = tab.ProjectType, State = tab.SaveStateToJsonObject() }.Save(path);

    public InferenceGenerationViewModelBase OpenProject(string path)
    {
        // If loading throws, no tab has been added yet.
        var document = InferenceProjectDocument.Load(path);
        var tab = AddTab(document.ProjectType);
        // A document without state opens a tab with default settings.
        if (document.State is not null)
            tab.LoadStateFromJsonObject(document.State);
        return tab;
    }

    /// <summary>
    /// The pattern is "*" plus the project file extension. A new filter object is built on each
    /// access.
    /// </summary>
    private static FilePickerFileType ProjectFileType => new("Inference project") { Patterns = ["*" + InferenceProjectDocument.FileExtension] };

    [RelayCommand]
    private async Task SaveProjectAs()
    {
        // Does nothing when no tab is selected or the main window has no storage provider.
        if (SelectedTab is null || App.MainWindow?.StorageProvider is not { } storage)
            return;
        var file = await storage.SaveFilePickerAsync(
            new FilePickerSaveOptions
            {
                SuggestedFileName = SelectedTab.TabTitle + InferenceProjectDocument.FileExtension,
                DefaultExtension = InferenceProjectDocument.FileExtension,
                FileTypeChoices = [ProjectFileType],
            }
        );
        if (file?.TryGetLocalPath() is { } path)
            SaveProject(SelectedTab, path);
    }

    [RelayCommand]
    private async Task OpenProjectFile()
    {
        if (App.MainWindow?.StorageProvider is not { } storage)
            return;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions { FileTypeFilter = [ProjectFileType] });
        if (files.FirstOrDefault()?.TryGetLocalPath() is not { } path)
            return;
        try
        {
            OpenProject(path);
        }
        catch (Exception e) when (e is IOException or InvalidDataException or System.Text.Json.JsonException)
        {
            notificationService.Show("Open project", e.Message, NotificationType.Error);
        }
    }

    [RelayCommand]
    private async Task Connect()
    {
        try
        {
            await ClientManager.ConnectAsync();
        }
        catch (Exception e)
        {
            notificationService.Show("Could not connect to ComfyUI", e.Message, NotificationType.Error);
        }
    }

    [RelayCommand]
    private Task Disconnect() => ClientManager.CloseAsync();

    /// <summary>
    /// These queue commands only forward to the prompt queue service, which keeps the queue's state
    /// and order.
    /// </summary>
    [RelayCommand]
    private void StartQueue() => PromptQueue.StartProcessing();

    [RelayCommand]
    private void StopQueue() => PromptQueue.StopProcessing();

    [RelayCommand]
    private void CancelCurrentQueueItem() => PromptQueue.CancelCurrent();

    [RelayCommand]
    private void RequeueItem(PromptQueueItem item) => PromptQueue.Requeue(item);

    [RelayCommand]
    private void RemoveQueueItem(PromptQueueItem item) => PromptQueue.Remove(item);

    [RelayCommand]
    private void ClearFinishedQueueItems() => PromptQueue.ClearFinished();

    [RelayCommand]
    private void ClearPendingQueueItems() => PromptQueue.ClearPending();

    [RelayCommand]
    private void RequeueAllFinishedQueueItems() => PromptQueue.RequeueAllFinished();

    [RelayCommand]
    private void MoveQueueItemUp(PromptQueueItem item) => PromptQueue.MoveUp(item);

    [RelayCommand]
    private void MoveQueueItemDown(PromptQueueItem item) => PromptQueue.MoveDown(item);
}
