using System.ComponentModel;
using System.Reflection;

namespace StabilityMatrix.Core.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The value's text: its [Description], else its name.
    /// </summary>
    public static string GetStringValue(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}
