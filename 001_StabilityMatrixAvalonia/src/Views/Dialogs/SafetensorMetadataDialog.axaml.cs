using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public class SafetensorMetadataDialog : UserControlBase
{
    public SafetensorMetadataDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the paired .axaml markup, whose x:Class must name this type.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
