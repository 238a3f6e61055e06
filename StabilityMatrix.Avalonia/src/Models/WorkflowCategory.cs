using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// A folder of the Workflows folder, with its subfolders and how many workflows it holds (nested ones included).
/// </summary>
public partial class WorkflowCategory : ObservableObject
{
    public required DirectoryPath Directory { get; init; }

    public required string Name { get; init; }

    public IReadOnlyList<WorkflowCategory> Children { get; init; } = [];

    public int Count { get; init; }

    [ObservableProperty]
    private bool isExpanded;
}
