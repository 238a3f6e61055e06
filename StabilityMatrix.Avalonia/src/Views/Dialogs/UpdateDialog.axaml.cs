/*
 * Defines a user control whose constructor only loads its paired Avalonia markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class UpdateDialog : UserControlBase
{
    public UpdateDialog()
    {
        InitializeComponent();
    }
}
