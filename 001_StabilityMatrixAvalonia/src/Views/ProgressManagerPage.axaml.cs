using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public class ProgressManagerPage : UserControlBase
{
    public ProgressManagerPage()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Loads the paired XAML layout at runtime; controls exist only after this call.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
