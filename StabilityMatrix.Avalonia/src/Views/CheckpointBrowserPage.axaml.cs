/*
 * Passes back navigation from the checkpoint browser page to the selected sub-page's content when
 * that content can navigate; otherwise it reports the request as unhandled.
 */
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Views;

public partial class CheckpointBrowserPage : UserControlBase, IHandleNavigation
{
    public CheckpointBrowserPage()
    {
        InitializeComponent();
    }

    public bool GoBack()
    {
        if (DataContext is CheckpointBrowserViewModel vm)
        {
            if (vm.SelectedPage?.Content is IHandleNavigation navigation)
            {
                return navigation.GoBack();
            }
        }

        // False means the request was not handled: there is no matching view model, no selected
        // page, or the content cannot navigate.
        return false;
    }
}
