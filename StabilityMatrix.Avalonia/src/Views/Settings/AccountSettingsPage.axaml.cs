/*
 * Code-behind for the account settings page; it only loads its markup.
 */
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Settings;

public partial class AccountSettingsPage : UserControlBase
{
    public AccountSettingsPage()
    {
        InitializeComponent();
    }
}
