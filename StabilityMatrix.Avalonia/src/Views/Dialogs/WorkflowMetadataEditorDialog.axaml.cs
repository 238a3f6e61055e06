/*
 * Code-behind for a view control whose constructor only loads the layout declared in its paired
 * markup.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class WorkflowMetadataEditorDialog : UserControlBase
{
    public WorkflowMetadataEditorDialog()
    {
        InitializeComponent();
    }
}
