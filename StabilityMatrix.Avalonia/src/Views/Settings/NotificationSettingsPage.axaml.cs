/*
 * User control whose constructor builds its interface from the paired XAML markup.
 */
using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.Settings;

public partial class NotificationSettingsPage : UserControlBase
{
    public NotificationSettingsPage()
    {
        InitializeComponent();
    }
}
