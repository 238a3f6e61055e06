// Stands in for Avalonia.Xaml.Interactivity: Interaction.Behaviors and its BehaviorCollection.
using System.Collections.Specialized;
using Avalonia.Collections;

namespace Avalonia.Xaml.Interactivity;

public class Interaction
{
    public static readonly AttachedProperty<BehaviorCollection?> BehaviorsProperty =
        AvaloniaProperty.RegisterAttached<Interaction, AvaloniaObject, BehaviorCollection?>("Behaviors");

    static Interaction()
    {
        BehaviorsProperty.Changed.AddClassHandler<AvaloniaObject>(
            (o, e) =>
            {
                (e.OldValue as BehaviorCollection)?.Detach();
                (e.NewValue as BehaviorCollection)?.Attach(o);
            }
        );
    }

    private Interaction() { }

    public static BehaviorCollection GetBehaviors(AvaloniaObject obj)
    {
        var behaviors = obj.GetValue(BehaviorsProperty);
        if (behaviors is null)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
        }
        return behaviors;
    }

    public static void SetBehaviors(AvaloniaObject obj, BehaviorCollection? value) =>
        obj.SetValue(BehaviorsProperty, value);
}

public class BehaviorCollection : AvaloniaList<Behavior>
{
    private AvaloniaObject? owner;

    public BehaviorCollection()
    {
        ResetBehavior = ResetBehavior.Remove;
        CollectionChanged += OnCollectionChanged;
    }

    internal void Attach(AvaloniaObject obj)
    {
        if (owner is not null && !ReferenceEquals(owner, obj))
            throw new InvalidOperationException("The behavior collection is already attached to another object.");
        owner = obj;
        foreach (var behavior in this)
            behavior.Attach(obj);
    }

    internal void Detach()
    {
        foreach (var behavior in this)
            behavior.Detach();
        owner = null;
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (owner is null)
            return;
        foreach (Behavior behavior in e.OldItems ?? Array.Empty<Behavior>())
            behavior.Detach();
        foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>())
            behavior.Attach(owner);
    }
}
