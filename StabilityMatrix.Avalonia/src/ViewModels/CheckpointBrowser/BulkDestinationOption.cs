/*
 * Immutable record pairing a label with a shared folder type that may be null; instances with
 * equal values compare equal.
 */
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

public record BulkDestinationOption(string Label, SharedFolderType? Folder);
