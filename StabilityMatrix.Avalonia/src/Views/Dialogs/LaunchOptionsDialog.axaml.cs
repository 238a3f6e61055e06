/*
 * Dialog view whose constructor loads its paired Avalonia XAML markup to build its controls.
 */
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class LaunchOptionsDialog : UserControlBase
{
    public LaunchOptionsDialog()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
