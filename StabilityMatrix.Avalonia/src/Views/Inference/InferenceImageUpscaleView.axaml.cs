/*
 * Avalonia code-behind for a view that derives from DockUserControlBase.
 */
using StabilityMatrix.Avalonia.Controls.Dock;

namespace StabilityMatrix.Avalonia.Views.Inference;

public partial class InferenceImageUpscaleView : DockUserControlBase
{
    public InferenceImageUpscaleView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
