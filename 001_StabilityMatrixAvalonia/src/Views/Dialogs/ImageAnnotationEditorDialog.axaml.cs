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
/// Compiled bindings expect an ImageAnnotationEditorDialogViewModel as DataContext.
/// </summary>
public class ImageAnnotationEditorDialog : UserControlBase
{
    public ImageAnnotationEditorDialog()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Passing false skips loading the markup, leaving the dialog with no header or canvas.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true) { if (loadXaml) { global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this); } }
}
