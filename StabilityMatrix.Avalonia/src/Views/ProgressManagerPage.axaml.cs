using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class ProgressManagerPage : UserControlBase
{
    /// <summary>
    /// Builds the page's layout in code (there is no XAML for it); controls exist only after this call.
    /// </summary>
    private void InitializeComponent()
    {
        PopulateLayout(null!, this);
    }
}
