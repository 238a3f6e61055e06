using FluentIcons.Common;

namespace StabilityMatrix.Avalonia.Models.Inference;

/// <summary>
/// A project type as the new tab picker shows it.
/// </summary>
public record InferenceProjectTypeInfo(InferenceProjectType ProjectType, string DisplayName, string Description, Symbol IconSymbol);

/// <summary>
/// The picker's group of project types under a heading.
/// </summary>
public record InferenceProjectTypeCategoryGroup(string DisplayName, IReadOnlyList<InferenceProjectTypeInfo> ProjectTypes);
