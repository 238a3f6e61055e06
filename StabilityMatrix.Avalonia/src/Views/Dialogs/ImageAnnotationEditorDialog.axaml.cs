/*
 * Code-behind for a dialog view whose layout and bindings come from its paired markup; the class
 * adds no logic beyond loading that markup when constructed.
 */
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using Task = System.Threading.Tasks.Task;
namespace StabilityMatrix.Avalonia.Views.Dialogs;
/// <summary>
/// Compiled bindings expect an ImageAnnotationEditorViewModel as DataContext.
/// </summary>
public partial class ImageAnnotationEditorDialog : UserControlBase
{
    public ImageAnnotationEditorDialog()
    {
        // Builds the control tree from the paired markup, so named controls and compiled bindings
        // exist only after this call.
        InitializeComponent();
    }
}
