using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageExtensionBrowserView : UserControlBase
{
    /// <summary>
    /// Avalonia views need InitializeComponent to load their XAML markup.
    /// </summary>
    public PackageExtensionBrowserView()
    {
        InitializeComponent();
    }
}
