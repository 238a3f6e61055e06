/*
 * Dialog view code-behind whose constructor only loads its Avalonia markup layout.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class InferenceConnectionHelpDialog : UserControlBase
{
    public InferenceConnectionHelpDialog()
    {
        InitializeComponent();
    }
}
