using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivitDetailsPage : UserControlBase
{
    public CivitDetailsPage()
    {
        // Builds the controls from the XAML; bindings then resolve against DataContext.
        InitializeComponent();
    }
}
