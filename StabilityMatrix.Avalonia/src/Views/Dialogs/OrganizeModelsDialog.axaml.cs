using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class OrganizeModelsDialog : UserControlBase
{
    /// <summary>
    /// The layout is built in code (InitializeComponent in OrganizeModelsDialog.Layout.axaml.cs).
    /// </summary>
    public OrganizeModelsDialog()
    {
        // Must run first so the built controls exist before use.
        InitializeComponent();
    }

    /// <summary>
    /// A preview row (PreviewItemTemplate.Build), built with this dialog as the parent its
    /// EnumBoolConverter resource is found in.
    /// </summary>
    private Control BuildPreviewItem()
    {
        var context = new CompiledAvaloniaXaml.XamlIlContext.Context<OrganizeModelsDialog>(
            null,
            [],
            "avares://StabilityMatrix.Avalonia/Views/Dialogs/OrganizeModelsDialog.axaml"
        )
        {
            RootObject = this,
        };
        context.PushParent(this);
        return (Control)PreviewItemTemplate.Build(context);
    }
}
