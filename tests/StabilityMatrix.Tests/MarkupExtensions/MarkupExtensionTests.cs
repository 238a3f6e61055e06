using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml;

namespace StabilityMatrix.Tests.MarkupExtensions;

public class MarkupExtensionTests
{
    [AvaloniaFact]
    public void ReferenceAndLoad_ResolveInXaml()
    {
        var host = (StackPanel)AvaloniaXamlLoader.Load(
            new Uri("avares://StabilityMatrix.Tests/MarkupExtensions/Host.axaml")
        );

        // Reference finds the named element of the document's name scope.
        Assert.Same(host.Children[0], host.Children[1].Tag);

        // Load loads the document that the relative URI names beside this one.
        var loaded = Assert.IsType<TextBlock>(((ContentControl)host.Children[2]).Content);
        Assert.Equal("loaded", loaded.Text);
    }
}
