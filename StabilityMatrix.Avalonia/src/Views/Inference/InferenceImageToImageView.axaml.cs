/*
 * Code-behind for a DockUserControlBase view whose constructor only loads its paired AXAML layout.
 */
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.Dock;

namespace StabilityMatrix.Avalonia.Views.Inference;

public partial class InferenceImageToImageView : DockUserControlBase
{
    public InferenceImageToImageView()
    {
        InitializeComponent();
    }
}
