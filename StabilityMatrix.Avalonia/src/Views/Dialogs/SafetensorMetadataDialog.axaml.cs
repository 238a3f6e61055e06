/*
 * Code-behind for the safetensor metadata dialog view, which loads its XAML layout when
 * constructed.
 */
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class SafetensorMetadataDialog : UserControlBase
{
    public SafetensorMetadataDialog()
    {
        InitializeComponent();
    }
}
