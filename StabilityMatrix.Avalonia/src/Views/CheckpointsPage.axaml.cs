/*
 * Code-behind for the checkpoints page; it only loads its markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class CheckpointsPage : UserControlBase
{
    public CheckpointsPage()
    {
        InitializeComponent();
    }
}
