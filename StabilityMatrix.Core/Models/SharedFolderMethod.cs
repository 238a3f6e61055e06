namespace StabilityMatrix.Core.Models;

/// <summary>
/// How a package reaches the data folder's shared model folders: its own model folders become
/// links to them, or it keeps its own.
/// </summary>
public enum SharedFolderMethod
{
    Symlink,
    None
}
