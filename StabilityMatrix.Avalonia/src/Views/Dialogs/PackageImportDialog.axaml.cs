/*
 * Code-behind for a dialog view whose constructor does nothing beyond building its layout from the
 * markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Core.Python;
using Icon = Projektanker.Icons.Avalonia.Icon;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class PackageImportDialog : UserControlBase
{
    public PackageImportDialog()
    {
        // Loads the paired XAML markup; without it the dialog's declared controls are never
        // created.
        InitializeComponent();
    }
}
