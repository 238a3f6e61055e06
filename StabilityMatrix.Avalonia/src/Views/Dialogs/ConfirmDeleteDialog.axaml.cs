/*
 * Code-behind for a dialog view, whose constructor builds the control from its paired XAML markup.
 */
#pragma warning disable 1591

namespace StabilityMatrix.Avalonia.Views.Dialogs
{
    public partial class ConfirmDeleteDialog : global::StabilityMatrix.Avalonia.Controls.UserControlBase
    {
        public ConfirmDeleteDialog()
        {
            InitializeComponent();
        }
    }
}
