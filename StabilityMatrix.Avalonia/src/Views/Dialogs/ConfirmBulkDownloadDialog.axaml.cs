/*
 * Code-behind for a dialog view whose layout is built from its XAML markup on construction.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class ConfirmBulkDownloadDialog : UserControlBase
{
    public ConfirmBulkDownloadDialog()
    {
        // Loads the markup into this instance before the control is used.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
