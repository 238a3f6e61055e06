// Stands in for Avalonia.Xaml.Interactivity: IAction, ActionCollection, Trigger.
using System.Collections.Specialized;
using Avalonia.Collections;
using Avalonia.Metadata;

namespace Avalonia.Xaml.Interactivity;

public interface IAction
{
    object? Execute(object? sender, object? parameter);
}

public class ActionCollection : AvaloniaList<IAction>
{
    public ActionCollection() => ResetBehavior = ResetBehavior.Remove;
}

public abstract class Trigger : Behavior
{
    protected Trigger()
    {
        Actions.CollectionChanged += OnActionsChanged;
    }

    [Content]
    public ActionCollection Actions { get; } = new();

    protected void Execute(object? sender, object? parameter)
    {
        foreach (var action in Actions.ToArray())
            action.Execute(sender, parameter);
    }

    // Actions are logical children, so their bindings see the behavior's DataContext and tree.
    private void OnActionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var item in e.OldItems ?? Array.Empty<object>())
            if (item is StyledElement element)
                LogicalChildren.Remove(element);
        foreach (var item in e.NewItems ?? Array.Empty<object>())
            if (item is StyledElement element)
                LogicalChildren.Add(element);
    }
}
