using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Behaviour lives in the bound ModelCategoriesDialogViewModel.
/// </summary>
public partial class ModelCategoriesDialog : UserControlBase
{
    public ModelCategoriesDialog()
    {
        InitializeComponent();
    }
}
