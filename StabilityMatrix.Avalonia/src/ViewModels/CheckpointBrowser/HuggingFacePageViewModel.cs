/*
 * Shows one of three modes: the curated categories while the query is empty, the search results of
 * a debounced query, or the files of one repository. Each new search, return to the categories or
 * opened repository cancels the pending search through a shared cancellation source, and
 * `lastPage` lets paging drop a page that belongs to a replaced search. The repository's files
 * live in `repoFiles` and are copied into `FilteredFiles` and `TreeNodes` by `ApplyFileFilter`.
 * Ticking a file or curated item calls back into `UpdateSelection`. An import starts every
 * download, then rescans the Models folders by file name to mark what is installed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.HuggingFace;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// The HuggingFace tab: curated categories while the query is empty, else the search results; a
/// result opens its repository's files. Ticked files and items download into the data folder's
/// Models/&lt;folder type&gt; folders (or a chosen folder) through the download service.
/// </summary>
[View(typeof(Views.HuggingFacePage))]
public partial class HuggingFacePageViewModel : PageViewModelBase
{
    /// <summary>
    /// Words of a file's path that tell which folder it belongs in; the first found wins, else Checkpoints.
    /// </summary>
    private static readonly (string Word, SharedFolderType Folder)[] FolderWords =
    [
        ("lora", SharedFolderType.Lora),
        ("embedding", SharedFolderType.Embeddings),
        ("clip_vision", SharedFolderType.ClipVision),
        ("image_encoder", SharedFolderType.ClipVision),
        ("ip-adapter", SharedFolderType.IpAdapter),
        ("ip_adapter", SharedFolderType.IpAdapter),
        ("t2i", SharedFolderType.T2IAdapter),
        ("controlnet", SharedFolderType.ControlNet),
        ("control_", SharedFolderType.ControlNet),
        ("esrgan", SharedFolderType.ESRGAN),
        ("upscale", SharedFolderType.ESRGAN),
        ("text encoder", SharedFolderType.TextEncoders),
        ("text_encoder", SharedFolderType.TextEncoders),
        ("clip_l", SharedFolderType.TextEncoders),
        ("t5xxl", SharedFolderType.TextEncoders),
        ("vae", SharedFolderType.VAE),
    ];

    private readonly HuggingFaceApiClient client;
    private readonly ITrackedDownloadService downloadService;
    private readonly ISettingsManager settingsManager;
    /// <summary>
    /// Replaced by each new search and cancelled by any mode change, so only the newest search's
    /// token is live and a stale delayed search stops before it touches state.
    /// </summary>
    private CancellationTokenSource? searchCancellation;
    /// <summary>
    /// The last page added to the results, null outside search mode; `LoadNextPageAsync` compares
    /// it after its await to drop a page whose search was replaced.
    /// </summary>
    private HuggingFaceSearchPage? lastPage;
    /// <summary>
    /// Every non-directory file of the open repository, unfiltered; imports and `ClearSelection`
    /// read this list, so a ticked file hidden by the filter is still imported or unticked.
    /// </summary>
    private List<HuggingFaceFileViewModel> repoFiles = [];

    public override string Title => "Hugging Face";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Globe };

    /// <summary>
    /// How many results a search page brings.
    /// </summary>
    public int PageSize { get; set; } = 30;

    /// <summary>
    /// How long typing must pause before the query is searched.
    /// </summary>
    public TimeSpan SearchDelay { get; set; } = TimeSpan.FromMilliseconds(400);

    public IReadOnlyList<CategoryViewModel> Categories { get; }

    /// <summary>
    /// Every value of the sort enum, in declaration order.
    /// </summary>
    public IReadOnlyList<HuggingFaceSearchSort> SortOptions { get; } = Enum.GetValues<HuggingFaceSearchSort>();

    public ObservableCollection<HuggingFaceSearchResultViewModel> SearchResults { get; } = [];

    public ObservableCollection<HuggingFaceFileViewModel> FilteredFiles { get; } = [];

    public ObservableCollection<HuggingFaceTreeNodeViewModel> TreeNodes { get; } = [];

    /// <summary>
    /// The order of this list decides `FindInstalledFolder`: the first folder type holding a file
    /// of that name wins.
    /// </summary>
    public IReadOnlyList<SharedFolderType> FolderTypes => HuggingFaceFileViewModel.FolderTypes;

    /// <summary>
    /// "Each file's own folder" (no fixed folder), then one entry per folder type.
    /// </summary>
    public IReadOnlyList<BulkDestinationOption> DestinationOptions { get; }

    public IAsyncRelayCommand Refresh { get; }

    public IRelayCommand SelectAll { get; }

    public IRelayCommand ClearSelection { get; }

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private HuggingFaceSearchSort selectedSortOption;

    /// <summary>
    /// Set by `SearchAsync` and cleared by `ShowCategories` and `OpenRepoAsync`, so it is never
    /// true together with `IsBrowsingRepo` from those paths.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCategoriesVisible))]
    private bool isSearchMode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCategoriesVisible))]
    private bool isBrowsingRepo;

    [ObservableProperty]
    private string? errorMessage;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool isLoadingMore;

    /// <summary>
    /// True once the last page added reports no next page.
    /// </summary>
    [ObservableProperty]
    private bool hasReachedEnd;

    [ObservableProperty]
    private string? currentRepoId;

    [ObservableProperty]
    private bool hideInstalled;

    [ObservableProperty]
    private bool isTreeView;

    [ObservableProperty]
    private string? fileFilterText;

    /// <summary>
    /// Counts ticked repository files plus ticked curated items.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectionSummary))]
    private int selectedCount;

    /// <summary>
    /// An option whose `Folder` is null means each file goes to its own suggested folder.
    /// </summary>
    [ObservableProperty]
    private BulkDestinationOption? selectedDestination;

    /// <summary>
    /// Set automatically by `UpdateSelection` when all ticked files agree on one folder; read by
    /// `ImportToFolderAsync` when no custom folder is set.
    /// </summary>
    [ObservableProperty]
    private SharedFolderType selectedFolderType;

    [ObservableProperty]
    private string? subfolder;

    [ObservableProperty]
    private bool isFolderAutoDetected;

    [ObservableProperty]
    private string? autoDetectedFolderText;

    /// <summary>
    /// When non-empty, it replaces the folder type and subfolder in `ImportToFolderAsync`.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCustomFolder))]
    private string? customFolderPath;

    [ObservableProperty]
    private string? importWarning;

    public bool IsCategoriesVisible => !IsSearchMode && !IsBrowsingRepo;

    public string SelectionSummary => $"{SelectedCount} selected";

    public bool HasCustomFolder => !string.IsNullOrEmpty(CustomFolderPath);

    private DirectoryPath ModelsDir => settingsManager.LibraryDir.JoinDir("Models");

    private IEnumerable<HuggingfaceItemViewModel> CuratedItems => Categories.SelectMany(c => c.Items);

    public HuggingFacePageViewModel(
        HuggingFaceApiClient client,
        ITrackedDownloadService downloadService,
        ISettingsManager settingsManager
    )
    {
        this.client = client;
        this.downloadService = downloadService;
        this.settingsManager = settingsManager;

        // Built once from the curated list, one category per `ModelCategory`; each item gets
        // `UpdateSelection` as its callback so ticking it updates the count and warning.
        Categories = HuggingfaceItem
            .LoadCuratedList()
            .GroupBy(item => item.ModelCategory)
            .Select(group => new CategoryViewModel(
                group.Key,
                group.Select(item => new HuggingfaceItemViewModel(item, client.BaseUrl, UpdateSelection)).ToList()
            ))
            .ToList();
        // The null entry comes first so it sits at the top of the picker.
        DestinationOptions =
        [
            new BulkDestinationOption("Each file's own folder", null),
            .. FolderTypes.Select(t => new BulkDestinationOption(EnumDescriptionConverter.GetDescription(t), t)),
        ];

        Refresh = new AsyncRelayCommand(RefreshAsync);
        SelectAll = new RelayCommand(() =>
        {
            // In a repository, only shown files that are not installed get ticked; in search mode
            // nothing is ticked.
            if (IsBrowsingRepo)
                SetSelected(FilteredFiles.Where(f => !f.IsInstalled), true);
            else if (IsCategoriesVisible)
                foreach (var item in CuratedItems.Where(i => !i.IsInstalled))
                    item.IsSelected = true;
        });
        ClearSelection = new RelayCommand(() =>
        {
            // Unticks every repository file, including those the filter hides, and every curated
            // item.
            SetSelected(repoFiles, false);
            foreach (var item in CuratedItems)
                item.IsSelected = false;
        });
    }

    /// <summary>
    /// Rescans on each load so files added or removed elsewhere show the right state.
    /// </summary>
    public override void OnLoaded() => UpdateCuratedInstalled();

    /// <summary>
    /// The folder a file's path suggests.
    /// </summary>
    public static SharedFolderType GuessFolder(string path) =>
        FolderWords.FirstOrDefault(w => path.Contains(w.Word, StringComparison.OrdinalIgnoreCase)) is { Word: not null } found
            ? found.Folder
            : SharedFolderType.StableDiffusion;

    partial void OnSearchQueryChanged(string? value)
    {
        // An empty or whitespace query returns to the categories at once; otherwise the search
        // waits `SearchDelay`, and each keystroke cancels the previous wait.
        if (string.IsNullOrWhiteSpace(value))
            ShowCategories();
        else
            StartSearch(SearchDelay);
    }

    partial void OnSelectedSortOptionChanged(HuggingFaceSearchSort value)
    {
        // Outside search mode the sort is only kept for the next search.
        if (IsSearchMode)
            StartSearch(TimeSpan.Zero);
    }

    partial void OnHideInstalledChanged(bool value) => ApplyFileFilter();

    partial void OnFileFilterTextChanged(string? value) => ApplyFileFilter();

    [RelayCommand]
    private void ClearSearch()
    {
        // Null, not "": the clear button's "!!SearchQuery" is false only for null.
        SearchQuery = null;
        // Needed because setting an already-null query raises no change, for example when leaving
        // a repository view.
        ShowCategories();
    }

    [RelayCommand]
    private void ClearCustomFolder() => CustomFolderPath = null;

    /// <summary>
    /// Brings the next page of the search, if there is one and none is coming.
    /// </summary>
    [RelayCommand]
    private async Task LoadNextPageAsync()
    {
        // Skipped while the first page or another next page is loading, and when there is no page
        // or it has no next one.
        if (!IsSearchMode || IsLoading || IsLoadingMore || lastPage is not { HasNextPage: true } page)
            return;

        IsLoadingMore = true;
        try
        {
            // `page` holds the reference taken before the await, so the check below fails if
            // `SearchAsync` or `ShowCategories` reset `lastPage` meanwhile.
            var next = await client.GetNextPageAsync(page);
            // A new search may have started meanwhile.
            if (lastPage == page)
                AddPage(next);
        }
        catch (HttpRequestException e)
        {
            ErrorMessage = $"Could not load more results: {e.Message}";
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    /// <summary>
    /// Downloads the ticked files into the destination chosen for all, else each into its own
    /// folder, and the ticked curated items into the folders their category suggests (the
    /// destination picker shows only beside a repository's files).
    /// </summary>
    [RelayCommand]
    private Task ImportAsync()
    {
        // For example, with "Each file's own folder" chosen, a ticked file whose
        // `SelectedDirectory` is Lora goes to Models/Lora.
        var fixedFolder = SelectedDestination?.Folder;
        // Only the file name is kept by `NewJob`, so a file under a repository subfolder still
        // lands directly in the chosen folder.
        var jobs = repoFiles
            .Where(f => f.IsSelected)
            .Select(f => NewJob(CurrentRepoId!, f.Path, ModelsDir.JoinDir((fixedFolder ?? f.SelectedDirectory).ToString())))
            .ToList();
        foreach (var item in CuratedItems.Where(i => i.IsSelected))
        {
            jobs.AddRange(
                item.Item.Files.Select(file =>
                    NewJob(
                        item.Item.RepositoryPath,
                        file,
                        ModelsDir.JoinDir(GuessFolder($"{item.Item.ModelCategory}/{file}").ToString())
                    )
                )
            );
        }
        return DownloadAsync(jobs);
    }

    /// <summary>
    /// Downloads the ticked files into the custom folder, else into the chosen folder type and subfolder.
    /// </summary>
    [RelayCommand]
    private Task ImportToFolderAsync()
    {
        // Without a custom folder, the target is Models/<type>/<subfolder>; a null subfolder joins
        // "", meaning the type folder itself.
        var folder = HasCustomFolder
            ? new DirectoryPath(CustomFolderPath!)
            : ModelsDir.JoinDir(SelectedFolderType.ToString(), Subfolder ?? "");
        return DownloadAsync(repoFiles.Where(f => f.IsSelected).Select(f => NewJob(CurrentRepoId!, f.Path, folder)).ToList());
    }

    /// <summary>
    /// The local path keeps only the file name of the repository path; the URL keeps the full path.
    /// </summary>
    private (Uri Url, FilePath Path) NewJob(string repoId, string path, DirectoryPath folder) =>
        (client.GetFileDownloadUrl(repoId, path), folder.JoinFile(Path.GetFileName(path)));

    /// <summary>
    /// Starts every download (the progress page lists them), clears the selection, and when all
    /// have ended marks what landed in the models folder as installed.
    /// </summary>
    private async Task DownloadAsync(List<(Uri Url, FilePath Path)> jobs)
    {
        // All downloads are created and started before any is awaited, so they run side by side;
        // the waiting loop below only collects their endings.
        var downloads = jobs.Select(job => downloadService.NewDownload(job.Url, job.Path)).ToList();
        foreach (var download in downloads)
            download.Start();
        // Cleared right after starting so new ticks can be made while the downloads run.
        ClearSelection.Execute(null);

        foreach (var download in downloads)
        {
            try
            {
                // Each failure is swallowed so the loop still waits for the remaining downloads.
                await download.WaitForCompletion();
            }
            catch (Exception)
            {
                // A failed or cancelled download shows on the progress page.
            }
        }

        // `MarkInstalled` only sets files as installed; it never clears a mark.
        foreach (var file in repoFiles)
            MarkInstalled(file);
        UpdateCuratedInstalled();
        // Reapplied so that hide-installed drops the files that just landed.
        ApplyFileFilter();
    }

    private async Task RefreshAsync()
    {
        // In a repository it reloads the file list, in search mode it reruns the search at once,
        // and in the categories it only rescans the installed state.
        if (IsBrowsingRepo)
            await OpenRepoAsync(CurrentRepoId!);
        else if (IsSearchMode)
            StartSearch(TimeSpan.Zero);
        else
            UpdateCuratedInstalled();
    }

    private void ShowCategories()
    {
        // Cancelling first keeps a pending search from switching back into search mode after this
        // reset.
        searchCancellation?.Cancel();
        IsSearchMode = false;
        IsBrowsingRepo = false;
        IsLoading = false;
        ErrorMessage = null;
        lastPage = null;
        HasReachedEnd = false;
        SearchResults.Clear();
        // The emptied list plus `ApplyFileFilter` clears the file list and tree.
        repoFiles = [];
        ApplyFileFilter();
        UpdateSelection();
    }

    private void StartSearch(TimeSpan delay)
    {
        // Cancelling the old source before replacing it means at most one search is live.
        searchCancellation?.Cancel();
        searchCancellation = new CancellationTokenSource();
        _ = SearchAsync(delay, searchCancellation.Token);
    }

    private async Task SearchAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        try
        {
            // A cancellation during the wait throws before any state changes, so old results stay
            // visible while the user types.
            await Task.Delay(delay, cancellationToken);
            IsBrowsingRepo = false;
            IsSearchMode = true;
            ErrorMessage = null;
            lastPage = null;
            HasReachedEnd = false;
            SearchResults.Clear();
            IsLoading = true;
            // The same token reaches the request, so a newer query also aborts a search already
            // under way.
            var page = await client.SearchModelsAsync(SearchQuery, SelectedSortOption, PageSize, cancellationToken);
            AddPage(page);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A newer query replaced this one.
        }
        catch (HttpRequestException e)
        {
            ErrorMessage = $"Search failed: {e.Message}";
        }
        finally
        {
            // A cancelled search leaves `IsLoading` to whatever replaced it, which sets the flag
            // itself.
            if (!cancellationToken.IsCancellationRequested)
                IsLoading = false;
        }
    }

    private void AddPage(HuggingFaceSearchPage page)
    {
        lastPage = page;
        foreach (var model in page.Items)
            SearchResults.Add(new HuggingFaceSearchResultViewModel(model, client.BaseUrl, OpenRepoAsync));
        HasReachedEnd = !page.HasNextPage;
    }

    private async Task OpenRepoAsync(string repoId)
    {
        // Stops a pending search from overriding the repository view when it fires.
        searchCancellation?.Cancel();
        CurrentRepoId = repoId;
        IsSearchMode = false;
        IsBrowsingRepo = true;
        ErrorMessage = null;
        IsLoading = true;
        // Cleared before the request, so a failed listing shows no files from the previous
        // repository.
        repoFiles = [];
        try
        {
            var files = await client.GetRepoFilesAsync(repoId);
            // Directories are dropped; the repository id is part of the guessed path, so for
            // "user/sdxl-vae" with file "model.safetensors" the path
            // "user/sdxl-vae/model.safetensors" contains "vae" and the folder is VAE.
            repoFiles = files
                .Where(f => !f.IsDirectory)
                .Select(f => new HuggingFaceFileViewModel(f, GuessFolder($"{repoId}/{f.Path}"), UpdateSelection))
                .ToList();
            // A file already present replaces the guessed folder with the folder that holds it.
            foreach (var file in repoFiles)
                MarkInstalled(file);
        }
        catch (HttpRequestException e)
        {
            ErrorMessage = $"Could not list the files of {repoId}: {e.Message}";
        }
        finally
        {
            IsLoading = false;
        }
        // After the finally block, so the filter and selection also refresh when the listing
        // failed.
        ApplyFileFilter();
        UpdateSelection();
    }

    /// <summary>
    /// The folder type under Models that holds a file of this name (in any subfolder), if any.
    /// </summary>
    private SharedFolderType? FindInstalledFolder(string fileName) =>
        FolderTypes
            .Where(type => ModelsDir.JoinDir(type.ToString()) is { Exists: true } dir
                && Directory.EnumerateFiles(dir, fileName, SearchOption.AllDirectories).Any())
            .Select(type => (SharedFolderType?)type)
            .FirstOrDefault();

    /// <summary>
    /// Matching is by file name only, anywhere under any folder type.
    /// </summary>
    private void MarkInstalled(HuggingFaceFileViewModel file)
    {
        if (FindInstalledFolder(file.Name) is { } folder)
        {
            file.IsInstalled = true;
            file.SelectedDirectory = folder;
        }
    }

    private void UpdateCuratedInstalled()
    {
        // An item is installed only when every one of its files is found; an item with no files
        // counts as installed because `All` on an empty list is true.
        foreach (var item in CuratedItems)
            item.IsInstalled = item.Item.Files.All(file => FindInstalledFolder(Path.GetFileName(file)) is not null);
    }

    /// <summary>
    /// Shows the repository's files that pass the name filter and, with hide-installed, are not installed.
    /// </summary>
    private void ApplyFileFilter()
    {
        // An empty filter text keeps every file; the match is a case-insensitive substring of the
        // full path.
        var shown = repoFiles
            .Where(f => !(HideInstalled && f.IsInstalled))
            .Where(f => string.IsNullOrEmpty(FileFilterText) || f.Path.Contains(FileFilterText, StringComparison.OrdinalIgnoreCase))
            .ToList();
        FilteredFiles.Clear();
        TreeNodes.Clear();
        foreach (var file in shown)
            FilteredFiles.Add(file);
        // The tree is built from the same filtered list, so both views always show the same files.
        foreach (var node in HuggingFaceTreeNodeViewModel.BuildTree(shown))
            TreeNodes.Add(node);
    }

    private static void SetSelected(IEnumerable<HuggingFaceFileViewModel> files, bool value)
    {
        foreach (var file in files.ToList())
            file.IsSelected = value;
    }

    private void UpdateSelection()
    {
        // Only ticked repository files count toward the folder suggestion; curated items only add
        // to the count and the login warning.
        var files = repoFiles.Where(f => f.IsSelected).ToList();
        var items = CuratedItems.Where(i => i.IsSelected).ToList();
        SelectedCount = files.Count + items.Count;

        // The import-to-folder flyout proposes the folder when every ticked file suggests the same one.
        var folders = files.Select(f => f.SelectedDirectory).Distinct().ToList();
        // One distinct folder sets detection; with no ticked file or mixed folders it stays off
        // and `SelectedFolderType` keeps its last value.
        IsFolderAutoDetected = folders.Count == 1;
        if (IsFolderAutoDetected)
        {
            SelectedFolderType = folders[0];
            AutoDetectedFolderText = $"Detected: {EnumDescriptionConverter.GetDescription(folders[0])}";
        }

        // Only ticked curated items are checked for login.
        var needLogin = items.Where(i => i.Item.LoginRequired).Select(i => i.Item.ModelName).ToList();
        ImportWarning = needLogin.Count > 0
            ? $"Login required: {string.Join(", ", needLogin)}"
            : null;
    }
}
