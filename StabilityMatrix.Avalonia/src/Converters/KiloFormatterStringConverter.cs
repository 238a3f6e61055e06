using System.Globalization;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// Shows a count shortly: 950 → "950", 1234 → "1.2K", 5600000 → "5.6M", and so on for "B".
/// </summary>
public class KiloFormatterStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is null || !double.TryParse(System.Convert.ToString(value, culture), NumberStyles.Any, culture, out var number))
            return value;

        foreach (var (size, suffix) in new[] { (1e9, "B"), (1e6, "M"), (1e3, "K") })
        {
            if (Math.Abs(number) >= size)
                return (number / size).ToString("0.#", culture) + suffix;
        }
        return number.ToString("0", culture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
