// Stands in for Projektanker.Icons.Avalonia: Attached.Icon, which sets a ContentControl's content to an Icon.
using Avalonia;
using Avalonia.Controls;

namespace Projektanker.Icons.Avalonia;

public class Attached
{
    public static readonly AttachedProperty<string?> IconProperty =
        AvaloniaProperty.RegisterAttached<Attached, ContentControl, string?>("Icon");

    static Attached()
    {
        IconProperty.Changed.AddClassHandler<ContentControl>(
            (control, e) => control.Content = e.NewValue is string value ? new Icon { Value = value } : null
        );
    }

    private Attached() { }

    public static string? GetIcon(ContentControl control) => control.GetValue(IconProperty);

    public static void SetIcon(ContentControl control, string? value) => control.SetValue(IconProperty, value);
}
