/*
 * Code-behind for a dialog view whose only logic is loading its markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class OAuthConnectDialog : UserControlBase
{
    public OAuthConnectDialog()
    {
        // Builds the child controls declared in the paired XAML.
        InitializeComponent();
    }
}
