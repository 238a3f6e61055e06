using System.Globalization;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// An enum value as its name, and a name back as the target enum's value.
/// </summary>
public class EnumStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Enum ? value.ToString() : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string name && Enum.TryParse(Nullable.GetUnderlyingType(targetType) ?? targetType, name, out var result)
            ? result
            : null;
}
