/*
 * Builds a user control whose layout is loaded from its XAML markup by InitializeComponent.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class RecommendedModelsDialog : UserControlBase
{
    public RecommendedModelsDialog()
    {
        InitializeComponent();
    }
}
