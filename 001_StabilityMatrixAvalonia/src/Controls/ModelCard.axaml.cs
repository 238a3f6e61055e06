using Avalonia.Controls;
using Avalonia.Interactivity;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A local model file as a tile; its data context is a ModelCardViewModel.
/// </summary>
public partial class ModelCard : UserControl
{
    public ModelCard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The model info button's command does the work (marking the click handled would keep a
    /// Button from running its command).
    /// </summary>
    private void ConnectedModelInfoButton_OnClick(object? sender, RoutedEventArgs e) { }
}
