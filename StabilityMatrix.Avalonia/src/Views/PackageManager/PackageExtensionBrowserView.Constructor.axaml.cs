using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageExtensionBrowserView : UserControlBase
{
    /// <summary>
    /// InitializeComponent builds the layout in code; this view loads no XAML.
    /// </summary>
    public PackageExtensionBrowserView()
    {
        InitializeComponent();
    }
}
