using Avalonia.Controls;
using Avalonia.Interactivity;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// Base of the program's views: tells its view model when the view is loaded and unloaded.
/// </summary>
public class UserControlBase : UserControl
{
    protected override Type StyleKeyOverride => typeof(UserControl);

    /// <summary>
    /// Completes when the view is ready to be shown.
    /// </summary>
    public virtual Task WaitForReady() => Task.CompletedTask;

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        (DataContext as ViewModelBase)?.OnLoaded();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        (DataContext as ViewModelBase)?.OnUnloaded();
    }
}
