/*
 * Loads the dialog's XAML on construction and, on a license-button tap, passes the bound
 * resource's license URL to ProcessRunner.OpenUrl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Processes;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class DownloadResourceDialog : UserControlBase
{
    public DownloadResourceDialog()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void LicenseButton_OnTapped(object sender, TappedEventArgs e)
    {
        // Nothing opens if DataContext isn't a DownloadResourceViewModel or LicenseUrl is null.
        if ((DataContext as DownloadResourceViewModel)?.Resource.LicenseUrl is { } url)
            ProcessRunner.OpenUrl(url.ToString());
    }
}
