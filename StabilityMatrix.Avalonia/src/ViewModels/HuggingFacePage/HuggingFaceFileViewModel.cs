using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.HuggingFace;

namespace StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

/// <summary>
/// A file of the open repository: ticked for import into its models folder, or installed there.
/// </summary>
public partial class HuggingFaceFileViewModel(HuggingFaceRepoFile file, SharedFolderType folder, Action onSelectionChanged)
    : ViewModelBase
{
    /// <summary>
    /// The folders a file can go to.
    /// </summary>
    public static IReadOnlyList<SharedFolderType> FolderTypes { get; } =
        Enum.GetValues<SharedFolderType>().Where(t => t != SharedFolderType.None).ToList();

    public HuggingFaceRepoFile File => file;

    public string Path => file.Path;

    public string Name => file.Name;

    /// <summary>
    /// The file's size, e.g. "1.5 GB".
    /// </summary>
    public string SizeLabel => FormatSize(file.Size);

    public IReadOnlyList<SharedFolderType> Directories => FolderTypes;

    [ObservableProperty]
    private SharedFolderType selectedDirectory = folder;

    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isInstalled;

    partial void OnIsSelectedChanged(bool value) => onSelectionChanged();

    public static string FormatSize(long bytes) =>
        bytes switch
        {
            >= 1L << 30 => $"{bytes / (double)(1L << 30):0.##} GB",
            >= 1L << 20 => $"{bytes / (double)(1L << 20):0.#} MB",
            >= 1L << 10 => $"{bytes / 1024d:0.#} KB",
            _ => $"{bytes} B"
        };
}
