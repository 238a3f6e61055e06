/*
 * Backs an Avalonia view whose constructor only loads the control's markup layout.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageInstallDetailView : UserControlBase
{
    public PackageInstallDetailView()
    {
        InitializeComponent();
    }
}
