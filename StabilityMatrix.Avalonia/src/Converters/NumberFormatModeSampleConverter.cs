using System.Globalization;
using Avalonia.Data.Converters;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Core.Models.Settings;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// A sample number and date as a number format mode formats them; as a multi-value converter, of
/// the first value (the others only make the sample anew when they change).
/// </summary>
public class NumberFormatModeSampleConverter : IValueConverter, IMultiValueConverter
{
    public static readonly DateTime SampleDate = new(2024, 5, 20, 14, 30, 0);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is NumberFormatMode mode
            ? string.Format(MainSettingsViewModel.GetNumberCulture(mode), "{0:N2}  {1:d}", 1234567.89, SampleDate)
            : value;

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        Convert(values[0], targetType, parameter, culture);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
