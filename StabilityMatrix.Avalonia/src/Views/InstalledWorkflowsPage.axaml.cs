/*
 * Code-behind whose constructor only loads the page's XAML-declared layout.
 */
using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class InstalledWorkflowsPage : UserControlBase
{
    public InstalledWorkflowsPage()
    {
        // Builds the controls declared in the matching XAML markup.
        InitializeComponent();
    }
}
