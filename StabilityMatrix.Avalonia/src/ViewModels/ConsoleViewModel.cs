using Avalonia.Threading;
using AvaloniaEdit.Document;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// A console's text: output written from any thread lands in the document on the UI thread; a carriage
/// return starts its line again (as progress bars use it), a newline starts a new one.
/// </summary>
public class ConsoleViewModel : ViewModelBase
{
    private bool carriageReturn;

    public TextDocument Document { get; } = new();

    /// <summary>
    /// Raised on the UI thread after output was written.
    /// </summary>
    public event EventHandler? Written;

    public void Post(string text) => Dispatcher.UIThread.Post(() => Write(text));

    public void PostLine(string text) => Post(text + "\n");

    public void Clear() =>
        Dispatcher.UIThread.Post(() =>
        {
            Document.Text = "";
            carriageReturn = false;
        });

    private void Write(string text)
    {
        text = text.Replace("\r\n", "\n");
        var start = 0;
        for (var i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && text[i] is not ('\n' or '\r'))
                continue;
            Append(text[start..i]);
            if (i < text.Length && text[i] == '\n')
                Append("\n");
            carriageReturn = i < text.Length ? text[i] == '\r' : carriageReturn;
            start = i + 1;
        }
        Written?.Invoke(this, EventArgs.Empty);
    }

    private void Append(string part)
    {
        if (part.Length == 0)
            return;
        if (carriageReturn && part != "\n")
        {
            var line = Document.GetLineByNumber(Document.LineCount);
            Document.Remove(line.Offset, line.Length);
        }
        carriageReturn = false;
        Document.Insert(Document.TextLength, part);
    }
}
