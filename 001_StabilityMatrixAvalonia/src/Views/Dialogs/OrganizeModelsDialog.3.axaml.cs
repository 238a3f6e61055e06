using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Models;
using DataGrid = Avalonia.Controls.DataGrid;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Interaction logic for OrganizeModelsDialog.axaml
/// </summary>
public partial class OrganizeModelsDialog : UserControlBase
{
    public OrganizeModelsDialog()
    {
        // Loads the layout from OrganizeModelsDialog.axaml; named controls stay null until this
        // call runs.
        InitializeComponent();
    }
}
