using Avalonia.Markup.Xaml;

namespace StabilityMatrix.Avalonia.MarkupExtensions;

/// <summary>
/// The values of the enum <typeparamref name="T"/> (as an ItemsSource); NoDefault leaves out its default (zero) value.
/// </summary>
public class EnumValues<T> : MarkupExtension
    where T : struct, Enum
{
    public bool NoDefault { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        Enum.GetValues<T>().Where(value => !NoDefault || !value.Equals(default(T))).ToList();
}
