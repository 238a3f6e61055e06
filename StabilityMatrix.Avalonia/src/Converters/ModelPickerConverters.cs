using System.Globalization;
using System.Windows.Input;
using Avalonia.Data.Converters;
using Avalonia.Labs.Controls;
using Avalonia.Media;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Converters;

/// <summary>
/// Whether the path names an existing file.
/// </summary>
public class FileExistsConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string { Length: > 0 } path && File.Exists(path);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Whether the path names no existing file.
/// </summary>
public class FileNotExistsConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !(value is string { Length: > 0 } path && File.Exists(path));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// A model category shown as a coloured chip.
/// </summary>
public record CategoryChip(string Text, IBrush ChipBackground, IBrush ChipForeground, ICommand? Command);

/// <summary>
/// (categories, command) to one chip per category, in the category's colour.
/// </summary>
public class CategoryChipsConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.FirstOrDefault() is IEnumerable<ModelCategory> categories
            ? categories
                .Select(category =>
                {
                    var color = Color.TryParse(category.Color, out var c) ? c : Colors.Gray;
                    var light = color.R * 0.299 + color.G * 0.587 + color.B * 0.114 > 150;
                    return new CategoryChip(
                        category.Name,
                        new SolidColorBrush(color),
                        light ? Brushes.Black : Brushes.White,
                        values.ElementAtOrDefault(1) as ICommand
                    );
                })
                .ToList()
            : null;
}

/// <summary>
/// (show NSFW, model is NSFW, preview path, image state): the overlay hides an NSFW model's preview
/// unless NSFW is shown; a missing or failed preview needs no overlay.
/// </summary>
public class ModelPickerNsfwOverlayVisibilityConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count == 4
        && values[0] is false
        && values[1] is true
        && values[2] is string { Length: > 0 } path
        && File.Exists(path)
        && values[3] is not AsyncImageState.Failed;
}
