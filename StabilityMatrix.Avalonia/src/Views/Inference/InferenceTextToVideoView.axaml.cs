/*
 * Code-behind for a dockable Avalonia view whose constructor only loads its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Core;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.Dock;

namespace StabilityMatrix.Avalonia.Views.Inference;

public partial class InferenceTextToVideoView : DockUserControlBase
{
    public InferenceTextToVideoView()
    {
        // Loads the paired XAML layout, so its controls exist once construction ends.
        InitializeComponent();
    }
}
