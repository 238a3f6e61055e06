#pragma warning disable 1591

namespace StabilityMatrix.Avalonia.Views.Dialogs
{
    /// <summary>
    /// Bindings in the markup expect a ConfirmDeleteDialogViewModel as data context.
    /// </summary>
    public class ConfirmDeleteDialog : global::StabilityMatrix.Avalonia.Controls.UserControlBase
    {
        public ConfirmDeleteDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passing false skips loading the markup, so the dialog shows none of its declared
        /// controls.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
