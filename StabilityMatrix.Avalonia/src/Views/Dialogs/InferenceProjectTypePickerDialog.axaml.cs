/*
 * Code-behind for an Avalonia user control whose constructor builds its layout from the matching
 * XAML markup.
 */
using CommunityToolkit.Mvvm.Input;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class InferenceProjectTypePickerDialog : UserControlBase
{
    public InferenceProjectTypePickerDialog()
    {
        // Must run first, because the XAML-defined child controls do not exist until this call
        // creates them.
        InitializeComponent();
    }
}
