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
    /// The model info button runs its command only; the click does not reach the card beneath it.
    /// </summary>
    private void ConnectedModelInfoButton_OnClick(object? sender, RoutedEventArgs e) => e.Handled = true;
}
