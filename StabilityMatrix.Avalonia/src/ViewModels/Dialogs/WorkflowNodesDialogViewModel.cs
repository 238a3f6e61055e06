using System.Text.Json.Nodes;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages.Extensions;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The custom nodes a workflow file uses, by the extension of the index that adds them, for a chosen
/// installed package: installed there, installable (ticked), or not in the index. ComfyUI's own nodes
/// (marked "comfy-core" in the file) are left out.
/// </summary>
[View(typeof(WorkflowNodesDialog))]
public partial class WorkflowNodesDialogViewModel(
    PackageExtensionManager extensionManager,
    ISettingsManager settingsManager,
    INotificationService notificationService
) : ContentDialogViewModelBase
{
    public InstalledWorkflow? Workflow { get; set; }

    public IReadOnlyList<InstalledPackage> AvailablePackages => settingsManager.Settings.InstalledPackages;

    [ObservableProperty]
    private InstalledPackage? selectedPackage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNoNodesMessage))]
    private bool isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNoNodesMessage))]
    private IReadOnlyList<WorkflowNodePackViewModel> nodePacks = [];

    public bool ShowNoNodesMessage => !IsLoading && NodePacks.Count == 0;

    partial void OnSelectedPackageChanged(InstalledPackage? value) => _ = LoadAsync();

    /// <summary>
    /// The node types of the workflow's nodes (UI format "nodes[].type", API format "class_type"),
    /// leaving out those the file marks as ComfyUI's own.
    /// </summary>
    public static IReadOnlyList<string> GetCustomNodeTypes(JsonNode? workflow)
    {
        var nodes = workflow?["nodes"] is JsonArray array
            ? array.Select(n => (Type: n?["type"]?.GetValue<string>(), Core: n?["properties"]?["cnr_id"]?.GetValue<string>() == "comfy-core"))
            : (workflow as JsonObject ?? []).Select(p => (Type: p.Value?["class_type"]?.GetValue<string>(), Core: false));
        return nodes.Where(n => !string.IsNullOrEmpty(n.Type) && !n.Core).Select(n => n.Type!).Distinct().ToList();
    }

    /// <summary>
    /// Groups the workflow's custom node types by the index's extensions and checks which are
    /// installed in the chosen package (the active one, else the first, at first).
    /// </summary>
    public async Task LoadAsync()
    {
        if (Workflow is null)
            return;
        if (SelectedPackage is null && AvailablePackages.Count > 0)
        {
            // choosing it loads again
            SelectedPackage = AvailablePackages.FirstOrDefault(p => p.Id == settingsManager.Settings.ActiveInstalledPackageId) ?? AvailablePackages[0];
            return;
        }
        IsLoading = true;
        try
        {
            var types = GetCustomNodeTypes(JsonNode.Parse(await File.ReadAllTextAsync(Workflow.FilePath)));
            var index = await extensionManager.GetIndexAsync();
            var installed = SelectedPackage is null ? [] : await extensionManager.GetInstalledExtensionsAsync(SelectedPackage, index);
            var known = index
                .Select(e => new WorkflowNodePackViewModel(e, types.Where(e.Nodes.Contains).ToList(), installed.Any(i => i.Definition == e), false))
                .Where(p => p.NodeTypes.Count > 0);
            var unknown = types
                .Where(t => !index.Any(e => e.Nodes.Contains(t)))
                .Select(t => new WorkflowNodePackViewModel(new PackageExtension { Title = t, Reference = new Uri(t, UriKind.Relative) }, [t], false, true));
            NodePacks = known.Concat(unknown).ToList();
        }
        catch (Exception e) when (e is HttpRequestException or System.Text.Json.JsonException or IOException)
        {
            notificationService.Show("Required nodes", e.Message, NotificationType.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Installs the ticked extensions into the chosen package.
    /// </summary>
    public async Task InstallSelectedAsync()
    {
        if (SelectedPackage is not { } package)
            return;
        foreach (var pack in NodePacks.Where(p => p.IsSelected && p.CanInstall))
        {
            try
            {
                await extensionManager.InstallExtensionAsync(package, pack.Extension);
                notificationService.Show("Required nodes", $"Installed {pack.Extension.Title} into {package.DisplayName}");
            }
            catch (ProcessException e)
            {
                notificationService.Show("Required nodes", e.Message, NotificationType.Error);
            }
        }
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.Resources["ContentDialogMaxWidth"] = 650d; // the view is 550 wide, besides the dialog's padding
        dialog.PrimaryButtonText = "Install selected";
        dialog.CloseButtonText = "Close";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }
}

/// <summary>
/// One extension a workflow needs (or one node type that no extension of the index adds).
/// </summary>
public partial class WorkflowNodePackViewModel(PackageExtension extension, IReadOnlyList<string> nodeTypes, bool isInstalled, bool isNotInIndex)
    : ObservableObject
{
    public PackageExtension Extension { get; } = extension;

    public IReadOnlyList<string> NodeTypes { get; } = nodeTypes;

    public bool IsInstalled { get; } = isInstalled;

    public bool IsNotInIndex { get; } = isNotInIndex;

    public bool CanInstall => !IsInstalled && !IsNotInIndex;

    public string Description => "Nodes: " + string.Join(", ", NodeTypes);

    [ObservableProperty]
    private bool isSelected = !isInstalled && !isNotInIndex;
}
