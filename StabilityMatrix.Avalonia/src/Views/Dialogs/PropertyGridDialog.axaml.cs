/*
 * Dialog view code-behind whose only behavior is building its declared layout.
 */
using Avalonia.Media;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class PropertyGridDialog : UserControlBase
{
    public PropertyGridDialog()
    {
        // Builds the child controls from the paired XAML markup.
        InitializeComponent();
    }
}
