using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Interaction logic for ChangelogDialog.axaml
/// </summary>
public partial class ChangelogDialog : UserControlBase
{
    public ChangelogDialog()
    {
        InitializeComponent();

        if (this.FindControl<BetterMarkdownScrollViewer>("MarkdownViewer") is not { } markdownViewer)
            return;

        // The viewer adds its own ScrollViewer as a visual child when it is built, not from a
        // template, so it is already here; without it, both checks return and default padding stays.
        if (markdownViewer.GetVisualChildren().OfType<ScrollViewer>().FirstOrDefault() is not { } scrollViewer)
            return;

        // The 18px right padding keeps text clear of the vertical scrollbar.
        scrollViewer.Padding = new Thickness(0, 0, 18, 0);
    }

    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
