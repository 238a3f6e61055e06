// Stands in for Avalonia.Xaml.Interactivity: Behavior, Behavior<T>.
using Avalonia.Controls;
using Avalonia.LogicalTree;

namespace Avalonia.Xaml.Interactivity;

public abstract class Behavior : StyledElement
{
    public AvaloniaObject? AssociatedObject { get; private set; }

    internal virtual Type AssociatedType => typeof(AvaloniaObject);

    internal void Attach(AvaloniaObject associatedObject)
    {
        if (ReferenceEquals(AssociatedObject, associatedObject))
            return;
        if (AssociatedObject is not null)
            throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
        if (!AssociatedType.IsInstanceOfType(associatedObject))
            throw new InvalidOperationException($"{GetType().Name} can only be attached to {AssociatedType.Name}.");

        AssociatedObject = associatedObject;
        // The behavior (and so its actions) sits in the logical tree under its object: it inherits
        // DataContext and resources, and $parent / FindAncestor bindings find the object's ancestors.
        if (associatedObject is StyledElement element)
        {
            if (Parent is null)
                ((ISetLogicalParent)this).SetParent(element);
            element.AttachedToLogicalTree += OnOwnerAttachedToLogicalTree;
            element.DetachedFromLogicalTree += OnOwnerDetachedFromLogicalTree;
            element.ResourcesChanged += OnOwnerResourcesChanged;
        }
        OnAttached();
    }

    internal void Detach()
    {
        if (AssociatedObject is null)
            return;
        OnDetaching();
        if (AssociatedObject is StyledElement element)
        {
            element.AttachedToLogicalTree -= OnOwnerAttachedToLogicalTree;
            element.DetachedFromLogicalTree -= OnOwnerDetachedFromLogicalTree;
            element.ResourcesChanged -= OnOwnerResourcesChanged;
            if (ReferenceEquals(Parent, element))
                ((ISetLogicalParent)this).SetParent(null);
        }
        AssociatedObject = null;
    }

    // The object does not list the behavior among its logical children, so it passes these on itself.
    private void OnOwnerAttachedToLogicalTree(object? sender, LogicalTreeAttachmentEventArgs e)
    {
        if (ReferenceEquals(Parent, sender))
            ((ILogical)this).NotifyAttachedToLogicalTree(e);
    }

    private void OnOwnerDetachedFromLogicalTree(object? sender, LogicalTreeAttachmentEventArgs e)
    {
        if (ReferenceEquals(Parent, sender))
            ((ILogical)this).NotifyDetachedFromLogicalTree(e);
    }

    private void OnOwnerResourcesChanged(object? sender, ResourcesChangedEventArgs e) =>
        ((ILogical)this).NotifyResourcesChanged(e);

    protected virtual void OnAttached() { }

    protected virtual void OnDetaching() { }
}

public abstract class Behavior<T> : Behavior
    where T : AvaloniaObject
{
    public new T AssociatedObject => (T)base.AssociatedObject!;

    internal override Type AssociatedType => typeof(T);
}
