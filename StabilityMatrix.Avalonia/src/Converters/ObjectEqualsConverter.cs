using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// True when all bound values are set and equal to the first.
/// </summary>
public class ObjectEqualsConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count > 1
        && !values.Contains(AvaloniaProperty.UnsetValue)
        && values.All(value => Equals(value, values[0]));
}
