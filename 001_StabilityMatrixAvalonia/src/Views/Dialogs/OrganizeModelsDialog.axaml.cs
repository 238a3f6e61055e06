using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class OrganizeModelsDialog : UserControlBase
{
    /// <summary>
    /// Layout and bindings come from the paired markup file, not code.
    /// </summary>
    public OrganizeModelsDialog()
    {
        // Must run first so markup-defined controls exist before use.
        InitializeComponent();
    }
}
