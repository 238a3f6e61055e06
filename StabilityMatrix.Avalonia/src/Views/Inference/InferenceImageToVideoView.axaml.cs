/*
 * A dockable user control whose code only loads its XAML layout when it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls.Dock;

namespace StabilityMatrix.Avalonia.Views.Inference;

public partial class InferenceImageToVideoView : DockUserControlBase
{
    public InferenceImageToVideoView()
    {
        // This loads the paired XAML markup, so named child controls exist only after this call.
        InitializeComponent();
    }
}
