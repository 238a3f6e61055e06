using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Data;

namespace StabilityMatrix.Avalonia;

/// <summary>
/// Binds a property of an object outside the logical tree (a transform, a command) through an
/// anchor in the tree, whose data context and ancestors the binding then reads; Avalonia 12 keeps
/// its own anchored Bind internal. Each binding on one anchor gets a relay property of its own.
/// </summary>
public static class AnchoredBindingExtensions
{
    private static readonly List<AttachedProperty<object?>> Relays = [];
    private static readonly ConditionalWeakTable<AvaloniaObject, StrongBox<int>> RelaysUsed = new();

    public static IDisposable Bind(this AvaloniaObject target, AvaloniaProperty property, BindingBase binding, object anchor)
    {
        var anchorObject = (AvaloniaObject)anchor;
        AttachedProperty<object?> relay;
        lock (Relays)
        {
            var used = RelaysUsed.GetOrCreateValue(anchorObject);
            if (used.Value == Relays.Count)
                Relays.Add(
                    AvaloniaProperty.RegisterAttached<AvaloniaObject, object?>(
                        $"AnchoredBinding{Relays.Count}",
                        typeof(AnchoredBindingExtensions)
                    )
                );
            relay = Relays[used.Value++];
        }
        anchorObject.Bind(relay, binding);
        return target.Bind(property, anchorObject.GetObservable(relay));
    }
}
