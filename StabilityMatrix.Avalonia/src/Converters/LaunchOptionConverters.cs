using System.Globalization;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// A launch option's value (null when not set, else a bool, number or text) as the control shows it:
/// text for a text box, checked or not for a check box; back, empty text is "not set".
/// </summary>
public class LaunchOptionConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (targetType == typeof(bool) || targetType == typeof(bool?))
            return value is true;
        return value is null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is "" ? null : value;
}

/// <summary>
/// A whole-number launch option's value as the double a number box holds (NaN when not set), and back.
/// </summary>
public class LaunchOptionIntDoubleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is null or "" ? double.NaN : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double d && !double.IsNaN(d) ? (int)Math.Round(d) : null;
}

/// <summary>
/// Converters applied one after the other (back: in reverse order).
/// </summary>
public class ValueConverterGroup : List<IValueConverter>, IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Enumerable.Reverse(this).Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
}
