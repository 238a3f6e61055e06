/*
 * Shows the extensions of one installed package in three searchable lists: index extensions not
 * yet installed, installed extensions and the contents of the selected extension pack. Refresh
 * fetches the index, scans the installed extensions against it, splits the two lists and reloads
 * the packs for the package's kind; every git job goes through RunEach, which reports failures and
 * then calls Refresh, so the lists always show the state after the job. Package must be set before
 * the page loads, since most commands use it with the null-forgiving operator. The index fetched
 * by the last Refresh is kept in a field and also serves AddRepository.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages.Extensions;
using StabilityMatrix.Core.Processes;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// An installed package's extensions: those of the extension index it can install, those installed
/// (update, uninstall, change version), and the extension packs saved for its kind of package.
/// </summary>
[View(typeof(PackageExtensionBrowserView))]
public partial class PackageExtensionBrowserViewModel : PageViewModelBase
{
    private readonly PackageExtensionManager extensionManager;
    private readonly INotificationService notificationService;
    private readonly MainWindowViewModel mainWindow;

    public PackageExtensionBrowserViewModel(
        PackageExtensionManager extensionManager,
        INotificationService notificationService,
        MainWindowViewModel mainWindow
    )
    {
        this.extensionManager = extensionManager;
        this.notificationService = notificationService;
        this.mainWindow = mainWindow;
        // Any change on the available collection raises ShowNoExtensionsFoundMessage again, since
        // that property reads its filtered count.
        AvailableItemsSearchCollection.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ShowNoExtensionsFoundMessage));
    }

    /// <summary>
    /// Completed by the first Refresh that gets past fetching the index; TrySetResult lets later
    /// refreshes call it again without throwing.
    /// </summary>
    private readonly TaskCompletionSource loaded = new();

    public InstalledPackage? Package { get; set; }

    public override string Title => $"{Package?.DisplayName} Extensions";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Library };

    /// <summary>
    /// Completes once the lists have loaded the first time.
    /// </summary>
    public Task FirstLoad => loaded.Task;

    public SearchCollection<PackageExtension> AvailableItemsSearchCollection { get; } =
        new((e, text) => Matches(text, e.Title, e.Author, e.Description));

    public SearchCollection<InstalledPackageExtension> InstalledItemsSearchCollection { get; } =
        new((e, text) => Matches(text, e.Definition.Title, e.Definition.Description, e.Directory.Name));

    public SearchCollection<SavedPackageExtension> SelectedExtensionPackSearchCollection { get; } =
        new((e, text) => Matches(text, e.Extension.Title));

    public ObservableCollection<SelectableItem<PackageExtension>> AvailableItemsSelection => AvailableItemsSearchCollection.Selection;

    public ObservableCollection<SelectableItem<InstalledPackageExtension>> InstalledItemsSelection => InstalledItemsSearchCollection.Selection;

    public ObservableCollection<SelectableItem<SavedPackageExtension>> ExtensionPackExtensionsSelection =>
        SelectedExtensionPackSearchCollection.Selection;

    public ObservableCollection<ExtensionPack> ExtensionPacks { get; } = [];

    [ObservableProperty]
    private ExtensionPack? selectedExtensionPack;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNoExtensionsFoundMessage))]
    private bool isLoading;

    [ObservableProperty]
    private bool isLoadingExtensionPacks;

    /// <summary>
    /// True only after loading ends and the search filter leaves no available extension, either
    /// because the index is empty or because everything is installed or filtered out.
    /// </summary>
    public bool ShowNoExtensionsFoundMessage => !IsLoading && AvailableItemsSearchCollection.FilteredItems.Count == 0;

    /// <summary>
    /// An empty list until the first successful fetch; a failed fetch leaves the previous index in
    /// place.
    /// </summary>
    private IReadOnlyList<PackageExtension> index = [];

    /// <summary>
    /// A case-insensitive substring match on any field; null fields never match. For example "lora"
    /// matches a title "LoRA Tools".
    /// </summary>
    private static bool Matches(string text, params string?[] fields) =>
        fields.Any(f => f?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);

    public override void OnLoaded()
    {
        // Loads only on the first visit; a refresh already in progress is not started twice.
        if (!FirstLoad.IsCompleted && !RefreshCommand.IsRunning)
            RefreshCommand.Execute(null);
    }

    /// <summary>
    /// With no pack selected the pack list becomes empty.
    /// </summary>
    partial void OnSelectedExtensionPackChanged(ExtensionPack? value) =>
        SelectedExtensionPackSearchCollection.SetItems(value?.Extensions ?? []);

    /// <summary>
    /// Reads the index, the package's extensions folder and the packs again: the index's extensions
    /// not installed yet are the available ones.
    /// </summary>
    [RelayCommand]
    private async Task Refresh()
    {
        // Without a package there is nothing to scan, and FirstLoad stays incomplete.
        if (Package is null)
            return;
        IsLoading = true;
        try
        {
            index = await extensionManager.GetIndexAsync();
        }
        catch (HttpRequestException e)
        {
            // Only HTTP failures are reported; the scan below then runs with the previous index.
            notificationService.Show("Extensions", $"Could not load the extension index: {e.Message}", NotificationType.Error);
        }
        var installed = await extensionManager.GetInstalledExtensionsAsync(Package, index);
        InstalledItemsSearchCollection.SetItems(installed);
        // An index entry is available when it equals no installed extension's definition, so with
        // 10 index entries of which 3 are installed, 7 are listed.
        AvailableItemsSearchCollection.SetItems(index.Where(e => installed.All(i => i.Definition != e)));
        IsLoading = false;
        RefreshExtensionPacks();
        // Set after the packs are loaded, so code awaiting FirstLoad sees all three lists filled.
        loaded.TrySetResult();
    }

    private void RefreshExtensionPacks()
    {
        IsLoadingExtensionPacks = true;
        // The selected pack is remembered by name, because the list is rebuilt with new pack
        // objects.
        var selected = SelectedExtensionPack?.Name;
        ExtensionPacks.Clear();
        foreach (var pack in extensionManager.GetExtensionPacks(Package!.PackageName))
            ExtensionPacks.Add(pack);
        // Falls back to the first pack, or null when the package's kind has no packs; setting it
        // also refills the pack's extension list.
        SelectedExtensionPack = ExtensionPacks.FirstOrDefault(p => p.Name == selected) ?? ExtensionPacks.FirstOrDefault();
        IsLoadingExtensionPacks = false;
    }

    /// <summary>
    /// Runs a git job on each item, reporting failures, then refreshes.
    /// </summary>
    private async Task RunEach<T>(IEnumerable<T> items, Func<T, Task> job)
    {
        IsLoading = true;
        // The items are copied first, since Refresh and the jobs can change the selection the
        // sequence reads from.
        foreach (var item in items.ToList())
        {
            try
            {
                // Jobs run one after another; a failing item does not stop the rest.
                await job(item);
            }
            catch (Exception e) when (e is ProcessException or IOException or UnauthorizedAccessException)
            {
                notificationService.Show("Extensions", e.Message, NotificationType.Error);
            }
        }
        // Refresh also sets IsLoading back to false.
        await Refresh();
    }

    [RelayCommand]
    private Task InstallSelectedExtensions() =>
        RunEach(AvailableItemsSelection.Select(i => i.Item), e => extensionManager.InstallExtensionAsync(Package!, e));

    [RelayCommand]
    private Task UpdateSelectedExtensions() =>
        RunEach(InstalledItemsSelection.Select(i => i.Item), e => extensionManager.UpdateExtensionAsync(e));

    [RelayCommand]
    private Task UninstallSelectedExtensions() =>
        RunEach(InstalledItemsSelection.Select(i => i.Item), e => extensionManager.UninstallExtensionAsync(e));

    [RelayCommand]
    private void SelectAllInstalledExtensions()
    {
        // Only the items that pass the current search filter are selected.
        foreach (var item in InstalledItemsSearchCollection.FilteredItems)
            item.IsSelected = true;
    }

    public void ClearSelection()
    {
        AvailableItemsSearchCollection.ClearSelection();
        InstalledItemsSearchCollection.ClearSelection();
        SelectedExtensionPackSearchCollection.ClearSelection();
    }

    /// <summary>
    /// Installs the extension in a git repository (its address asked for when not given).
    /// </summary>
    [RelayCommand]
    private async Task AddRepository(string? url)
    {
        // Cancelling the prompt gives null, which fails the parse below and ends the command.
        url ??= await AskText("Add a repository", "Git address of an extension (https://.../name.git)");
        if (!Uri.TryCreate(url, UriKind.Absolute, out var reference))
            return;
        // A repository already in the index is installed as that entry; otherwise a new entry is
        // titled after the last path segment, e.g. a path "/user/my-ext.git/" gives "my-ext".
        var extension = index.FirstOrDefault(e => e.Reference == reference || e.CloneUrl == url)
            ?? new PackageExtension { Title = Path.GetFileNameWithoutExtension(reference.AbsolutePath.TrimEnd('/')), Reference = reference };
        await RunEach([extension], e => extensionManager.InstallExtensionAsync(Package!, e));
    }

    [RelayCommand]
    private void OpenSettings() => mainWindow.CurrentPage = mainWindow.Pages.OfType<SettingsViewModel>().First();

    /// <summary>
    /// Checks the extension out at another of its versions, chosen from its tags and branches.
    /// </summary>
    [RelayCommand]
    private async Task SetExtensionVersion(InstalledPackageExtension? extension)
    {
        if (extension is null)
            return;
        // The versions come from the extension's tags and branches.
        var versions = await extensionManager.GetVersionsAsync(extension);
        // Preselects the current version when it is in the list, so Change with no new choice
        // checks out the same version.
        var comboBox = new ComboBox { ItemsSource = versions, SelectedItem = versions.FirstOrDefault(v => v == extension.Version), HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch };
        var dialog = new FAContentDialog
        {
            Title = $"{extension.Definition.Title}: change version",
            Content = comboBox,
            PrimaryButtonText = "Change",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Change with nothing selected does nothing; the checkout runs through RunEach, so errors
        // are reported and the lists refreshed.
        if (await dialog.ShowAsync(App.MainWindow) == FAContentDialogResult.Primary && comboBox.SelectedItem is string version)
            await RunEach([extension], e => PackageExtensionManager.SetVersionAsync(e.Directory, version));
    }

    // Extension packs

    [RelayCommand]
    private Task CreateExtensionPackFromAvailable(string? name) =>
        CreateExtensionPack(name, AvailableItemsSelection.Select(i => new SavedPackageExtension(i.Item, null)));

    [RelayCommand]
    private Task CreateExtensionPackFromInstalled(string? name) =>
        CreateExtensionPack(name, InstalledItemsSelection.Select(i => new SavedPackageExtension(i.Item.Definition, i.Item.Version)));

    private async Task CreateExtensionPack(string? name, IEnumerable<SavedPackageExtension> extensions)
    {
        // The selection is copied before the name prompt is awaited, so the pack gets what was
        // selected when the command started.
        var chosen = extensions.ToList();
        name ??= await AskText("New extension pack", "Name of the pack");
        // Cancel or a blank name saves nothing.
        if (string.IsNullOrWhiteSpace(name))
            return;
        extensionManager.SaveExtensionPack(new ExtensionPack { Name = name.Trim(), PackageName = Package!.PackageName, Extensions = chosen });
        ClearSelection();
        RefreshExtensionPacks();
        // The new pack is selected by its trimmed name, the name it was saved under.
        SelectedExtensionPack = ExtensionPacks.FirstOrDefault(p => p.Name == name.Trim());
    }

    [RelayCommand]
    private void AddExtensionsToPack(ExtensionPack pack) =>
        AddToPack(pack, AvailableItemsSelection.Select(i => new SavedPackageExtension(i.Item, null)));

    [RelayCommand]
    private void AddInstalledExtensionsToPack(ExtensionPack pack) =>
        AddToPack(pack, InstalledItemsSelection.Select(i => new SavedPackageExtension(i.Item.Definition, i.Item.Version)));

    /// <summary>
    /// Adds the extensions to the pack; one already in it takes the new version.
    /// </summary>
    private void AddToPack(ExtensionPack pack, IEnumerable<SavedPackageExtension> extensions)
    {
        foreach (var saved in extensions.ToList())
        {
            // An extension already in the pack with the same reference is replaced, so adding one
            // at another version keeps one entry, now at the end.
            pack.Extensions.RemoveAll(e => e.Extension.Reference == saved.Extension.Reference);
            pack.Extensions.Add(saved);
        }
        // The pack is saved as a whole after all additions; the selection is then cleared and the
        // pack list reloaded.
        extensionManager.SaveExtensionPack(pack);
        ClearSelection();
        RefreshExtensionPacks();
    }

    [RelayCommand]
    private Task InstallExtensionPack() =>
        SelectedExtensionPack is { } pack ? RunEach([pack], p => extensionManager.InstallExtensionPackAsync(Package!, p)) : Task.CompletedTask;

    [RelayCommand]
    private Task OpenExtensionPackFolder()
    {
        // Creates the packs folder first, so it can be opened before any pack is saved.
        extensionManager.PacksDir.Create();
        return App.MainWindow?.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(extensionManager.PacksDir)) ?? Task.CompletedTask;
    }

    [RelayCommand]
    private void DeleteExtensionPack(ExtensionPack? pack)
    {
        if (pack is null)
            return;
        // The pack list is reloaded, which selects the first remaining pack.
        extensionManager.DeleteExtensionPack(pack);
        RefreshExtensionPacks();
    }

    [RelayCommand]
    private void RemoveExtensionsFromPack()
    {
        if (SelectedExtensionPack is not { } pack)
            return;
        // The selection is copied because removing items and resetting the list changes it.
        foreach (var item in ExtensionPackExtensionsSelection.ToList())
            pack.Extensions.Remove(item.Item);
        extensionManager.SaveExtensionPack(pack);
        // Only the pack's own list is reset; the pack list is not reloaded.
        SelectedExtensionPackSearchCollection.SetItems(pack.Extensions);
    }

    private static async Task<string?> AskText(string title, string watermark)
    {
        var textBox = new TextBox { Watermark = watermark, MinWidth = 360 };
        var dialog = new FAContentDialog
        {
            Title = title,
            Content = textBox,
            PrimaryButtonText = "OK",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Focuses the box once the dialog is open, so typing can start at once.
        dialog.Opened += (_, _) => textBox.Focus();
        // Cancel gives null; OK gives the box's text, which may be empty.
        return await dialog.ShowAsync(App.MainWindow) == FAContentDialogResult.Primary ? textBox.Text : null;
    }
}
