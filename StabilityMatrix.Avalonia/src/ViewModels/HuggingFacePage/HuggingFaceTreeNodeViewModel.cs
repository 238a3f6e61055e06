using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

/// <summary>
/// A folder or a file of the repository's tree; ticking a folder ticks every file under it that is not installed.
/// </summary>
public partial class HuggingFaceTreeNodeViewModel : ViewModelBase
{
    public required string Label { get; init; }

    /// <summary>
    /// The file of a file node, null for a folder.
    /// </summary>
    public HuggingFaceFileViewModel? HuggingFaceFile { get; init; }

    public bool IsFolder => HuggingFaceFile is null;

    public ObservableCollection<HuggingFaceTreeNodeViewModel> Children { get; } = [];

    /// <summary>
    /// How many files a folder holds and their total size.
    /// </summary>
    public string SizeDescription
    {
        get
        {
            var files = Files.ToList();
            return $"{files.Count} files, {HuggingFaceFileViewModel.FormatSize(files.Sum(f => f.File.Size))}";
        }
    }

    [ObservableProperty]
    private bool isExpanded = true;

    [ObservableProperty]
    private bool isSelected;

    private IEnumerable<HuggingFaceFileViewModel> Files =>
        HuggingFaceFile is { } file ? [file] : Children.SelectMany(c => c.Files);

    partial void OnIsSelectedChanged(bool value)
    {
        foreach (var file in Files.Where(f => !f.IsInstalled))
            file.IsSelected = value;
    }

    /// <summary>
    /// The top level of the tree that the files' paths make, folders first.
    /// </summary>
    public static List<HuggingFaceTreeNodeViewModel> BuildTree(IEnumerable<HuggingFaceFileViewModel> files)
    {
        var root = new HuggingFaceTreeNodeViewModel { Label = "" };
        foreach (var file in files)
        {
            var node = root;
            var parts = file.Path.Split('/');
            foreach (var folder in parts[..^1])
            {
                var child = node.Children.FirstOrDefault(c => c.IsFolder && c.Label == folder);
                if (child is null)
                {
                    child = new HuggingFaceTreeNodeViewModel { Label = folder };
                    node.Children.Insert(node.Children.Count(c => c.IsFolder), child);
                }
                node = child;
            }
            node.Children.Add(new HuggingFaceTreeNodeViewModel { Label = parts[^1], HuggingFaceFile = file });
        }
        return root.Children.ToList();
    }
}
