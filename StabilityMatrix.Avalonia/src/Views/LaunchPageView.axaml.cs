/*
 * Sets up the launch page's console text editor with the console preset once the template is
 * applied, and scrolls it near its end whenever the shared scroll-to-bottom event fires. The
 * handler is attached on load and detached on unload, so an unloaded view stops scrolling.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class LaunchPageView : UserControlBase
{
    /// <summary>
    /// How many lines short of the last line the scroll stops.
    /// </summary>
    private const int LineOffset = 5;

    /// <summary>
    /// Initializes a new instance of the <see cref="LaunchPageView"/> class.
    /// </summary>
    public LaunchPageView()
    {
        InitializeComponent();
    }

    protected override void OnApplyTemplate(
        global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e
    )
    {
        base.OnApplyTemplate(e);

        Helpers.TextEditorConfigs.Configure(Console, Models.TextEditorPreset.Console);
    }

    protected override void OnUnloaded(global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        Core.Helper.EventManager.Instance.ScrollToBottomRequested -= OnScrollToBottomRequested;
    }

    protected override void OnLoaded(global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        Core.Helper.EventManager.Instance.ScrollToBottomRequested += OnScrollToBottomRequested;
    }

    private void OnScrollToBottomRequested(object? sender, EventArgs e)
    {
        // The scroll runs on the UI thread whatever thread raises the event.
        global::Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
        {
            var editor = this.FindControl<AvaloniaEdit.TextEditor>("Console");
            if (editor?.Document is null)
                return;
            var atLine = Math.Max(editor.Document.LineCount - LineOffset, 1);
            editor.ScrollToLine(atLine);
        });
    }
}
