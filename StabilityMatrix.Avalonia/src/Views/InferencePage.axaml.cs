/*
 * Code-behind for the inference page; it only loads its markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class InferencePage : UserControlBase
{
    public InferencePage() => InitializeComponent();
}
