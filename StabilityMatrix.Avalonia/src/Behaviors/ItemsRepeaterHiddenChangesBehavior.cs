/*
 * Watches the repeater's item source for collection changes made while the repeater is not
 * effectively visible, and forces a relayout by reassigning its layout once it is visible again
 * and lays out. The source subscription follows ItemsSource changes and is dropped on detach, and
 * a single flag links the collection handler to the layout handler.
 */
using System;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using ItemsRepeater = FluentAvalonia.UI.Controls.FAItemsRepeater;

namespace StabilityMatrix.Avalonia.Behaviors;

public class ItemsRepeaterHiddenChangesBehavior : Behavior<ItemsRepeater>
{
    /// <summary>
    /// Set by OnSourceCollectionChanged and cleared by OnRepeaterLayoutUpdated once the refresh has
    /// run.
    /// </summary>
    private bool changedWhileHidden;
    private INotifyCollectionChanged? observedSource;

    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.PropertyChanged += OnRepeaterPropertyChanged;
        AssociatedObject.LayoutUpdated += OnRepeaterLayoutUpdated;

        ObserveSource(AssociatedObject.ItemsSource);
    }

    protected override void OnDetaching()
    {
        AssociatedObject.PropertyChanged -= OnRepeaterPropertyChanged;
        AssociatedObject.LayoutUpdated -= OnRepeaterLayoutUpdated;

        ObserveSource(null);

        base.OnDetaching();
    }

    private void OnRepeaterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == ItemsRepeater.ItemsSourceProperty)
        {
            ObserveSource(e.NewValue);
        }
    }

    private void ObserveSource(object? source)
    {
        if (observedSource is not null)
        {
            observedSource.CollectionChanged -= OnSourceCollectionChanged;
        }

        // Sources that raise no change notifications leave nothing subscribed, so changes to them
        // are never flagged.
        observedSource = source as INotifyCollectionChanged;

        if (observedSource is not null)
        {
            observedSource.CollectionChanged += OnSourceCollectionChanged;
        }
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (AssociatedObject is { } repeater && !repeater.IsEffectivelyVisible)
        {
            changedWhileHidden = true;
        }
    }

    private void OnRepeaterLayoutUpdated(object? sender, EventArgs e)
    {
        // LayoutUpdated fires often, so this guard limits the reset to one per hidden-change
        // episode and waits until the repeater is visible.
        if (
            !changedWhileHidden
            || AssociatedObject is not { } repeater
            || !repeater.IsEffectivelyVisible
        )
        {
            return;
        }

        changedWhileHidden = false;

        var layout = repeater.Layout;
        repeater.Layout = null;
        repeater.Layout = layout;
    }
}
