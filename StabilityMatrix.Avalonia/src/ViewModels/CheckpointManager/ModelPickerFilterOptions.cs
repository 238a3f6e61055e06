using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointManager;

/// <summary>
/// How the model picker orders its models.
/// </summary>
public enum CheckpointSortMode
{
    Title,
    FileName,
    BaseModel,
    LastModified,
}

/// <summary>
/// A filter choice of the model picker (a base model or a category); Changed runs when it is
/// toggled.
/// </summary>
public partial class FilterOptionViewModel(string name, string description, IBrush colorBrush, Action changed)
    : ObservableObject
{
    public string Name { get; } = name;

    public string Description { get; } = description;

    public IBrush ColorBrush { get; } = colorBrush;

    [ObservableProperty]
    private bool isSelected;

    partial void OnIsSelectedChanged(bool value) => changed();
}

public class BaseModelOptionViewModel(string name, string description, IBrush colorBrush, Action changed)
    : FilterOptionViewModel(name, description, colorBrush, changed);

public class CategoryOptionViewModel(string name, string description, IBrush colorBrush, Action changed)
    : FilterOptionViewModel(name, description, colorBrush, changed);
