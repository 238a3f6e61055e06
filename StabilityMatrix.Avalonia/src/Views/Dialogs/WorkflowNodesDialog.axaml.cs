/*
 * Code-behind for a dialog view whose constructor builds its layout from the paired markup file.
 */
using System.Diagnostics.CodeAnalysis;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class WorkflowNodesDialog : UserControlBase
{
    public WorkflowNodesDialog()
    {
        // Loads the markup-defined child controls; skipping it leaves the dialog without content.
        InitializeComponent();
    }
}
