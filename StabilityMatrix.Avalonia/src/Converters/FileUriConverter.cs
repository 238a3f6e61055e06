using System.Globalization;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// A file path as a file:// URI (other values pass through).
/// </summary>
public class FileUriConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string { Length: > 0 } path ? new Uri(Path.GetFullPath(path)) : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Uri { IsFile: true } uri ? uri.LocalPath : value;
}
