using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// Show an enum value by its [Display] attribute's name or description.
/// </summary>
public static class EnumAttributeConverters
{
    public static IValueConverter DisplayName { get; } =
        new FuncValueConverter<Enum?, string?>(value => GetDisplay(value)?.GetName() ?? value?.ToString());

    public static IValueConverter DisplayDescription { get; } =
        new FuncValueConverter<Enum?, string?>(value => GetDisplay(value)?.GetDescription());

    private static DisplayAttribute? GetDisplay(Enum? value) =>
        value?.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>();
}
