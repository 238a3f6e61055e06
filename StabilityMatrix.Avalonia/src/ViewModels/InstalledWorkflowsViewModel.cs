/*
 * Shows the ComfyUI workflow files under the library's Workflows folder, together with a tree of
 * its subfolders. Refresh reloads every workflow and rebuilds the tree, then ShowWorkflows filters
 * the cached list by the chosen folder, the nesting switch and the search text. Changing any of
 * those three runs the filter again. Commands that change files on disk (editing metadata,
 * deleting a workflow or a folder) call Refresh afterwards, so the list and the folder counts
 * follow.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The ComfyUI workflow files (JSON) in the data folder's Workflows folder as cards; its subfolders
/// are categories. Cards drag into ComfyUI as files; their menu edits, reveals or deletes them.
/// </summary>
[View(typeof(Views.InstalledWorkflowsPage))]
public partial class InstalledWorkflowsViewModel(ISettingsManager settingsManager, IServiceProvider services)
    : PageViewModelBase
{
    /// <summary>
    /// The cache of all loaded workflows, sorted by name. NewCategory counts from it and
    /// ShowWorkflows filters it, so Refresh fills it before building the tree.
    /// </summary>
    private IReadOnlyList<InstalledWorkflow> allWorkflows = [];

    public override string Title => "Workflows";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Library };

    public DirectoryPath WorkflowsDir => settingsManager.LibraryDir.JoinDir("Workflows");

    [ObservableProperty]
    private bool showFolders;

    [ObservableProperty]
    private IReadOnlyList<WorkflowCategory> categories = [];

    [ObservableProperty]
    private WorkflowCategory? selectedCategory;

    [ObservableProperty]
    private bool showNestedWorkflows;

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private IReadOnlyList<InstalledWorkflow> displayedWorkflows = [];

    /// <summary>
    /// Reloads the folder each time the page is loaded.
    /// </summary>
    public override void OnLoaded() => Refresh();

    partial void OnSelectedCategoryChanged(WorkflowCategory? value) => ShowWorkflows();

    partial void OnShowNestedWorkflowsChanged(bool value) => ShowWorkflows();

    partial void OnSearchQueryChanged(string? value) => ShowWorkflows();

    /// <summary>
    /// Reads the Workflows folder again: its workflow files and its folder tree (keeping the chosen folder).
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        // Creates the folder if it is missing, so that enumerating a nonexistent directory cannot
        // throw.
        WorkflowsDir.Create();
        allWorkflows = Directory
            .EnumerateFiles(WorkflowsDir, "*.json", SearchOption.AllDirectories)
            .Select(file => InstalledWorkflow.Load(file))
            .OfType<InstalledWorkflow>()
            .OrderBy(workflow => workflow.Workflow.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Remembered by path because the tree is rebuilt from new objects. If that folder no
        // longer exists, the root is selected instead.
        var selected = SelectedCategory?.Directory.FullPath;
        var root = NewCategory(WorkflowsDir);
        root.IsExpanded = true;
        Categories = [root];
        // With no subfolders the tree is hidden, and ShowWorkflows then always includes nested
        // files.
        ShowFolders = root.Children.Count > 0;
        SelectedCategory = Flatten(root).FirstOrDefault(c => c.Directory.FullPath == selected) ?? root;
        // Called explicitly so the list updates even when setting SelectedCategory raised no
        // change.
        ShowWorkflows();
    }

    /// <summary>
    /// Builds the tree recursively, with subfolders sorted ignoring case. Count includes workflows
    /// in all descendant folders.
    /// </summary>
    private WorkflowCategory NewCategory(DirectoryPath dir) =>
        new()
        {
            Directory = dir,
            Name = dir.Name,
            Children = Directory
                .EnumerateDirectories(dir)
                .Order(StringComparer.OrdinalIgnoreCase)
                .Select(sub => NewCategory(sub))
                .ToList(),
            Count = allWorkflows.Count(workflow => IsIn(workflow, dir, nested: true)),
        };

    /// <summary>
    /// Lists the tree depth-first, with each category before its descendants, so the root is found
    /// first.
    /// </summary>
    private static IEnumerable<WorkflowCategory> Flatten(WorkflowCategory category) =>
        category.Children.SelectMany(Flatten).Prepend(category);

    private static bool IsIn(InstalledWorkflow workflow, DirectoryPath dir, bool nested)
    {
        var folder = workflow.FilePath.Directory!.FullPath;
        // The separator keeps a folder from matching a sibling with the same prefix: for
        // "Workflows/Art", "Workflows/Artist" fails while "Workflows/Art/Old" passes when nested
        // is set.
        return folder == dir.FullPath || (nested && folder.StartsWith(dir.FullPath + Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// The chosen folder's workflows (with its subfolders' when asked, or when there are no folders to
    /// choose) that match the query by name, description, author or file name.
    /// </summary>
    private void ShowWorkflows()
    {
        // With nothing selected, the whole Workflows folder is the scope.
        var dir = SelectedCategory?.Directory ?? WorkflowsDir;
        // A blank or whitespace-only query shows every workflow in scope.
        var query = SearchQuery?.Trim();
        DisplayedWorkflows = allWorkflows
            .Where(workflow => IsIn(workflow, dir, ShowNestedWorkflows || !ShowFolders))
            .Where(workflow =>
                string.IsNullOrEmpty(query)
                || new[]
                {
                    workflow.Workflow.Name,
                    workflow.Workflow.Description,
                    workflow.Workflow.Author?.Username,
                    workflow.FilePath.Name,
                }.Any(text => text?.Contains(query, StringComparison.OrdinalIgnoreCase) == true)
            )
            .ToList();
    }

    [RelayCommand]
    private void OpenSourcePage(InstalledWorkflow workflow) => IOCommands.OpenUrlCommand.Execute(workflow.Workflow.Url);

    [RelayCommand]
    private async Task EditMetadata(InstalledWorkflow workflow)
    {
        var editor = services.GetRequiredService<WorkflowMetadataEditorViewModel>();
        editor.InstalledWorkflow = workflow;
        var dialog = editor.GetDialog();
        dialog.PrimaryButtonText = "Save";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        if (await dialog.ShowAsync() == FAContentDialogResult.Primary)
        {
            // Saves first and then refreshes, so the card shows the edited metadata and a changed
            // name re-sorts.
            editor.Save();
            Refresh();
        }
    }

    /// <summary>
    /// A card's click shows what the workflow says about itself, in the metadata editor.
    /// </summary>
    [RelayCommand]
    private Task OpenDetails(InstalledWorkflow workflow) => EditMetadata(workflow);

    /// <summary>
    /// Shows the custom nodes the workflow needs, for an installed package, and installs the ticked ones.
    /// </summary>
    [RelayCommand]
    private async Task CheckRequiredNodes(InstalledWorkflow workflow)
    {
        var nodes = services.GetRequiredService<WorkflowNodesDialogViewModel>();
        nodes.Workflow = workflow;
        // Loading starts without being awaited, so the dialog opens while the node list fills in.
        _ = nodes.LoadAsync();
        if (await nodes.GetDialog().ShowAsync() == FAContentDialogResult.Primary)
            await nodes.InstallSelectedAsync();
    }

    [RelayCommand]
    private Task OpenInExplorer(InstalledWorkflow workflow) => RevealAsync(workflow.FilePath.Directory!);

    [RelayCommand]
    private Task OpenCategoryInExplorer(object? category) =>
        category is WorkflowCategory { Directory: var dir } ? RevealAsync(dir) : Task.CompletedTask;

    [RelayCommand]
    private void Delete(InstalledWorkflow workflow)
    {
        File.Delete(workflow.FilePath);
        Refresh();
    }

    /// <summary>
    /// Deletes a subfolder with all it holds, once the user confirms; the Workflows folder itself stays.
    /// </summary>
    [RelayCommand]
    private async Task DeleteCategory(object? category)
    {
        // The tree passes items as object, so anything that is not a category is ignored. The
        // Workflows folder itself is refused, so only subfolders can be deleted.
        if (category is not WorkflowCategory { Directory: var dir } || dir.FullPath == WorkflowsDir.FullPath)
            return;
        var confirm = new FAContentDialog
        {
            Title = $"Delete the folder \"{dir.Name}\" and its workflows?",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
        };
        if (await confirm.ShowAsync() != FAContentDialogResult.Primary)
            return;
        // Removes every file and subfolder inside before the list is rebuilt.
        Directory.Delete(dir, recursive: true);
        Refresh();
    }

    /// <summary>
    /// Without a main window nothing is opened, and a completed task is returned.
    /// </summary>
    private static Task RevealAsync(DirectoryPath dir) =>
        App.MainWindow?.Launcher.LaunchDirectoryInfoAsync(
            new DirectoryInfo(dir)
        ) ?? Task.CompletedTask;
}
