using System;
using System.CodeDom.Compiler;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class LaunchPageView : UserControlBase
{
    private const int LineOffset = 5;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Avalonia.Controls.Grid LaunchButtonGrid;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::FluentAvalonia.UI.Controls.TeachingTip TeachingTip1;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Avalonia.Controls.Grid StopButtonGrid;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::AvaloniaEdit.TextEditor Console;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Avalonia.Controls.TextBox ManualInputBox;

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
        global::Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
        {
            var editor = this.FindControl<AvaloniaEdit.TextEditor>("Console");
            if (editor?.Document is null)
                return;
            var atLine = Math.Max(editor.Document.LineCount - LineOffset, 1);
            editor.ScrollToLine(atLine);
        });
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(global::System.Boolean loadXaml = true)
    {
        if (loadXaml)
        {
global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this); }
        var nameScope = this.FindNameScope();
        LaunchButtonGrid = nameScope?.Find<global::Avalonia.Controls.Grid >("LaunchButtonGrid")!;
        TeachingTip1 = nameScope?.Find<global::FluentAvalonia.UI.Controls.TeachingTip >("TeachingTip1")!;
        StopButtonGrid = nameScope?.Find<global::Avalonia.Controls.Grid >("StopButtonGrid")!;
        SelectPackageComboBox = nameScope?.Find<global::Avalonia.Controls.ComboBox >("SelectPackageComboBox")!;
        Console = nameScope?.Find<global::AvaloniaEdit.TextEditor >("Console")!;
        ManualInputBox = nameScope?.Find<global::Avalonia.Controls.TextBox >("ManualInputBox")!;
    }
}
