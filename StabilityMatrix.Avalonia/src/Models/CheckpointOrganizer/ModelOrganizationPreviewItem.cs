using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Models.CheckpointOrganizer;

public enum ModelOrganizationPreviewStatus
{
    Ready,
    Conflict,
    Skipped,
    Unchanged,
}

/// <summary>
/// One model file in the organize preview: where it is, where the pattern puts it (paths below the
/// Models folder), and why it would not move.
/// </summary>
public class ModelOrganizationPreviewItem : ObservableObject
{
    public required LocalModelFile Model { get; init; }

    public ModelOrganizationPreviewStatus Status { get; init; }

    public string DisplayName => Model.DisplayName;

    public string CurrentPath => Model.RelativePath;

    public string? TargetPath { get; init; }

    public string? Note { get; init; }
}

/// <summary>
/// A variable of the naming pattern, as the variables table shows it.
/// </summary>
public record ModelOrganizationVariable(string Variable, string Description);
