using Avalonia;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Dock.Avalonia.Controls;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Core;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls.Dock;

namespace StabilityMatrix.Avalonia.Views.Inference;

public class InferenceTextToVideoView : DockUserControlBase
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Avalonia.Controls.DockControl Dock;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.RootDock Root;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ProportionalDock MainLayout;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ToolDock ConfigPane;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.Tool ConfigTool;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter Splitter1;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ProportionalDock CenterProportionalDock;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ToolDock PromptPane;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.Tool PromptTool;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ToolDock GeneratePane;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.Tool GenerateTool;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter Splitter2;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ToolDock ImageGalleryPane;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.Tool ImageGalleryTool;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter Splitter3;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.ToolDock ImageFolderPane;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    internal global::Dock.Model.Avalonia.Controls.Tool ImageFolderTool;

    public InferenceTextToVideoView()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);

        var nameScope = this.FindNameScope();
        Dock = nameScope?.Find<global::Dock.Avalonia.Controls.DockControl>("Dock");
        Root = nameScope?.Find<global::Dock.Model.Avalonia.Controls.RootDock>("Root");
        MainLayout = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ProportionalDock>("MainLayout");
        ConfigPane = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ToolDock>("ConfigPane");
        ConfigTool = nameScope?.Find<global::Dock.Model.Avalonia.Controls.Tool>("ConfigTool");
        Splitter1 = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter>("Splitter1");
        CenterProportionalDock = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ProportionalDock>(
            "CenterProportionalDock");
        PromptPane = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ToolDock>("PromptPane");
        PromptTool = nameScope?.Find<global::Dock.Model.Avalonia.Controls.Tool>("PromptTool");
        GeneratePane = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ToolDock>("GeneratePane");
        GenerateTool = nameScope?.Find<global::Dock.Model.Avalonia.Controls.Tool>("GenerateTool");
        Splitter2 = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter>("Splitter2");
        ImageGalleryPane = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ToolDock>("ImageGalleryPane");
        ImageGalleryTool = nameScope?.Find<global::Dock.Model.Avalonia.Controls.Tool>("ImageGalleryTool");
        Splitter3 = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ProportionalDockSplitter>("Splitter3");
        ImageFolderPane = nameScope?.Find<global::Dock.Model.Avalonia.Controls.ToolDock>("ImageFolderPane");
        ImageFolderTool = nameScope?.Find<global::Dock.Model.Avalonia.Controls.Tool>("ImageFolderTool");
    }
}
