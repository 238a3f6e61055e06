using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class UpdateDialog : UserControlBase
{
    public UpdateDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the paired axaml; its compiled bindings expect an UpdateViewModel.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
