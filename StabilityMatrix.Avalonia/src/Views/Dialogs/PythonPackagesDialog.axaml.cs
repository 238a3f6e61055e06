using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class PythonPackagesDialog : UserControlBase
{
    public PythonPackagesDialog()
    {
        // Loads the XAML layout; its compiled bindings expect a PythonPackagesViewModel.
        InitializeComponent();
    }
}
