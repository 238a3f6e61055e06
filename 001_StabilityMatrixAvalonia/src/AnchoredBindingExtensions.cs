using Avalonia;
using Avalonia.Data;

namespace StabilityMatrix.Avalonia;

/// <summary>
/// Binds a property of an object outside the logical tree (a transform, a command) through an
/// anchor in the tree, whose data context and ancestors the binding then reads; Avalonia 12 keeps
/// its own anchored Bind internal.
/// </summary>
public static class AnchoredBindingExtensions
{
    private static readonly Dictionary<AvaloniaProperty, AttachedProperty<object?>> Relays = [];

    public static IDisposable Bind(this AvaloniaObject target, AvaloniaProperty property, BindingBase binding, object anchor)
    {
        AttachedProperty<object?>? relay;
        lock (Relays)
        {
            if (!Relays.TryGetValue(property, out relay))
                Relays[property] = relay = AvaloniaProperty.RegisterAttached<AvaloniaObject, object?>(
                    $"Anchored{property.OwnerType.Name}{property.Name}{Relays.Count}",
                    typeof(AnchoredBindingExtensions)
                );
        }
        var anchorObject = (AvaloniaObject)anchor;
        anchorObject.Bind(relay, binding);
        return target.Bind(property, anchorObject.GetObservable(relay));
    }
}
