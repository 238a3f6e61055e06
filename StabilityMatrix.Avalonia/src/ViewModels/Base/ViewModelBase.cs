using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

public abstract class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Called when the view showing this view model is loaded.
    /// </summary>
    public virtual void OnLoaded() { }

    /// <summary>
    /// Called when the view showing this view model is unloaded.
    /// </summary>
    public virtual void OnUnloaded() { }
}
