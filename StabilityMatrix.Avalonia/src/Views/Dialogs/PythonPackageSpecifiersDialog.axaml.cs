/*
 * Code-behind for a dialog view whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class PythonPackageSpecifiersDialog : UserControlBase
{
    public PythonPackageSpecifiersDialog()
    {
        // Builds the controls declared in the paired markup; without it the view stays empty.
        this.InitializeComponent();
    }
}
