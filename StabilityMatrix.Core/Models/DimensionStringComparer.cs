/*
 * Sorts dimension strings such as "512 x 768". TryParse reads both numbers, and Compare puts
 * strings that parse first, by width then height, with the rest after them in ordinal order.
 */
using System.Collections;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// Orders "width x height" strings by width, then height, as numbers; other strings come last.
/// </summary>
public class DimensionStringComparer : IComparer, IComparer<string>
{
    public static bool TryParse(string? text, out int width, out int height)
    {
        width = height = 0;
        var parts = text?.Split('x', StringSplitOptions.TrimEntries);
        // Needs exactly two positive integers, so "512x" and "0x512" fail; on failure width may
        // still hold a parsed value.
        return parts is { Length: 2 }
            && int.TryParse(parts[0], out width)
            && int.TryParse(parts[1], out height)
            && width > 0
            && height > 0;
    }

    public int Compare(string? x, string? y)
    {
        var xValid = TryParse(x, out var xWidth, out var xHeight);
        var yValid = TryParse(y, out var yWidth, out var yHeight);
        // A string that parses sorts before one that does not, whatever their text.
        if (xValid != yValid)
            return xValid ? -1 : 1;
        if (!xValid)
            return string.CompareOrdinal(x, y);
        return xWidth != yWidth ? xWidth.CompareTo(yWidth) : xHeight.CompareTo(yHeight);
    }

    /// <summary>
    /// Anything that is not a string becomes null, which counts as not parsing.
    /// </summary>
    public int Compare(object? x, object? y) => Compare(x as string, y as string);
}
