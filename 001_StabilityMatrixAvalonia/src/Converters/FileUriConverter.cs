using System.Globalization;
using Avalonia.Data.Converters;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// A file path as a file:// URI (null for no path), for image sources that take a URI.
/// </summary>
public class FileUriConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string { Length: > 0 } path ? new Uri(Path.GetFullPath(path)) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        (value as Uri)?.LocalPath;
}
