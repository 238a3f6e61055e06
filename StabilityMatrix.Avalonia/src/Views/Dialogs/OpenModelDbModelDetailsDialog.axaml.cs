/*
 * Code-behind for a view whose constructor only loads its markup layout and adds no behavior
 * beyond what UserControlBase provides.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.VendorLabs;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class OpenModelDbModelDetailsDialog : UserControlBase
{
    public OpenModelDbModelDetailsDialog()
    {
        // Loads the markup into this control; without this call the view would show nothing.
        InitializeComponent();
    }
}
