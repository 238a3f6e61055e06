using System.Text.Json.Serialization;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Core.Models.Packages.Extensions;

/// <summary>
/// An extension (a git repository of custom nodes) as the extension index lists it.
/// </summary>
public record PackageExtension
{
    public required string Title { get; init; }

    public string? Author { get; init; }

    /// <summary>
    /// Its repository's page; with ".git" added, its clone address.
    /// </summary>
    public required Uri Reference { get; init; }

    public string? Description { get; init; }

    /// <summary>
    /// The node types it adds, as workflows name them.
    /// </summary>
    public List<string> Nodes { get; init; } = [];

    [JsonIgnore]
    public string CloneUrl => Reference.AbsoluteUri.EndsWith(".git") ? Reference.AbsoluteUri : Reference.AbsoluteUri.TrimEnd('/') + ".git";

    /// <summary>
    /// The folder it is cloned into: its repository's name.
    /// </summary>
    [JsonIgnore]
    public string FolderName => Path.GetFileNameWithoutExtension(Reference.AbsolutePath.TrimEnd('/'));
}

/// <summary>
/// An extension cloned into a package's extensions folder, at a version (a tag, or a branch at a commit).
/// </summary>
public record InstalledPackageExtension(PackageExtension Definition, DirectoryPath Directory, string? Version);

/// <summary>
/// An extension saved in a pack, with the version it had when saved (none: the newest).
/// </summary>
public record SavedPackageExtension(PackageExtension Extension, string? Version);

/// <summary>
/// A named list of extensions for one kind of package, kept as a file in the data folder's ExtensionPacks folder.
/// </summary>
public class ExtensionPack
{
    public required string Name { get; set; }

    public required string PackageName { get; set; }

    public List<SavedPackageExtension> Extensions { get; set; } = [];
}
