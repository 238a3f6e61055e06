using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;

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

    /// <summary>
    /// A click on the card selects it; a click on its preview image's button expands the image.
    /// </summary>
    private void Card_OnTapped(object? sender, TappedEventArgs e)
    {
        if ((e.Source as Visual)?.FindAncestorOfType<Button>(true) is null && DataContext is ModelCardViewModel card)
            card.SelectModelCommand.Execute(null);
    }
}
