/*
 * Code-behind for the package install browser: it loads the view's markup and, when Escape is
 * pressed, asks the bound view model to clear its search query.
 */
using Avalonia.Input;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageInstallBrowserView : UserControlBase
{
    public PackageInstallBrowserView()
    {
        InitializeComponent();
    }

    private void InputElement_OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Other keys return at once, so their handling is left untouched.
        if (e.Key != Key.Escape)
        {
            return;
        }

        // clear the search query when the user presses escape
        if (DataContext is PackageInstallBrowserViewModel vm)
        {
            vm.ClearSearchQuery();
        }
    }
}
