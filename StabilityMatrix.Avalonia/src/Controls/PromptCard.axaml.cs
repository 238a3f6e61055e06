using Avalonia.Controls;
using Avalonia.Media;
using AvaloniaEdit;
using StabilityMatrix.Avalonia.Controls.TextMarkers;
using StabilityMatrix.Avalonia.ViewModels.Inference;

namespace StabilityMatrix.Avalonia.Controls;

public partial class PromptCard : UserControlBase
{
    public PromptCard()
    {
        InitializeComponent();
        var editor = this.FindControl<TextEditor>("PromptEditor")!;
        MarkerService = new TextMarkerService(editor);
        editor.TextArea.TextView.LineTransformers.Add(MarkerService);
        editor.TextArea.TextView.BackgroundRenderers.Add(MarkerService);
        editor.TextChanged += (_, _) =>
        {
            if (DataContext is PromptCardViewModel vm && vm.Prompt != editor.Text)
                vm.Prompt = editor.Text;
            MarkErrors(editor);
        };
        DataContextChanged += (_, _) =>
        {
            if (DataContext is PromptCardViewModel vm && vm.Prompt != editor.Text)
                editor.Text = vm.Prompt;
        };
    }

    /// <summary>
    /// Underlines the prompt's reported errors (an unknown embedding, a bad weight).
    /// </summary>
    public TextMarkerService MarkerService { get; }

    private void MarkErrors(TextEditor editor)
    {
        MarkerService.RemoveAll(_ => true);
        if (DataContext is not PromptCardViewModel vm)
            return;
        var errors = vm.FindPromptErrors(editor.Text);
        foreach (var error in errors)
        {
            if (MarkerService.TryCreate(error.Offset, error.Length) is { } marker)
            {
                marker.MarkerColor = Colors.Red;
                marker.ToolTip = error.Message;
            }
        }
        ToolTip.SetTip(editor, errors.Count > 0 ? string.Join("\n", errors.Select(e => e.Message)) : null);
    }
}
