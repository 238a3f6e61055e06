/*
 * Code-behind for a markup-defined user control; its only logic is a constructor that builds the
 * control from that markup.
 */
using Avalonia.Markup.Xaml;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class ConfirmPackageDeleteDialog : UserControlBase
{
    public ConfirmPackageDeleteDialog()
    {
        // Loads the controls declared in markup; it must run before any code uses them.
        InitializeComponent();
    }
}
