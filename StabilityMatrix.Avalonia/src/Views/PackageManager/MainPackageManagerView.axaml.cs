/*
 * Code-behind for the package manager's main view; it only loads its markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class MainPackageManagerView : UserControlBase
{
    public MainPackageManagerView()
    {
        InitializeComponent();
    }
}
