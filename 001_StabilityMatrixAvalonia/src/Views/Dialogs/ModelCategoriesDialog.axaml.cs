using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Behaviour lives in the bound ModelCategoriesDialogViewModel.
/// </summary>
public class ModelCategoriesDialog : UserControlBase
{
    public ModelCategoriesDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the paired .axaml markup; without this call the dialog renders empty.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
