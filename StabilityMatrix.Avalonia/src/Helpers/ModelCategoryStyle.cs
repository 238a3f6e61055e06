using Avalonia.Media;

namespace StabilityMatrix.Avalonia.Helpers;

/// <summary>
/// The colours offered for model categories; a new category takes the next one.
/// </summary>
public static class ModelCategoryStyle
{
    public static IReadOnlyList<Color> Palette { get; } =
        new[]
        {
            "#E53935", "#D81B60", "#8E24AA", "#5E35B1", "#3949AB", "#1E88E5", "#039BE5", "#00ACC1",
            "#00897B", "#43A047", "#7CB342", "#C0CA33", "#FDD835", "#FFB300", "#FB8C00", "#6D4C41",
        }
            .Select(Color.Parse)
            .ToList();
}
