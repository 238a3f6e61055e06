/*
 * Code-behind for a user control whose only behavior is loading its markup-defined layout when
 * constructed.
 */
using System.CodeDom.Compiler;
using FluentAvalonia.UI.Windowing;
using StabilityMatrix.Avalonia.Controls;
using Avalonia.Controls;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.Views.Settings;

public partial class InferenceSettingsPage : UserControlBase
{
    public InferenceSettingsPage()
    {
        // Builds the control tree from the paired axaml markup; without it the view stays empty.
        InitializeComponent();
    }
}
