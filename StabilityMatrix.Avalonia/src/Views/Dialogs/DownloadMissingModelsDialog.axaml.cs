/*
 * Backs a dialog view: constructing it loads the control's layout from its markup, with no other
 * setup.
 */
using Avalonia.Interactivity;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class DownloadMissingModelsDialog : UserControlBase
{
    public DownloadMissingModelsDialog()
    {
        InitializeComponent();
    }
}
