/*
 * Code-behind control whose constructor only loads the layout from its matching XAML.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class MaskEditorDialog : UserControlBase
{
    public MaskEditorDialog()
    {
        InitializeComponent();
    }
}
