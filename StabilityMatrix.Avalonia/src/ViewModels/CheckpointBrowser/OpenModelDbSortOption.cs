namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// The orders the OpenModelDB browser lists its models in when no query is given.
/// </summary>
public enum OpenModelDbSortOption
{
    Latest,
    Oldest,
    Name,
}
