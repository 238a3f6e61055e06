/*
 * Once the dialog loads, a teaching tip is opened on the first ComfyUI entry in the package list,
 * and the tip's action button closes it.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Core.Models.Packages;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Interaction logic for OneClickInstallDialog.axaml
/// </summary>
public partial class OneClickInstallDialog : UserControl
{
    public OneClickInstallDialog()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // Need to show ComfyUI TeachingTip
        var teachingTip =
            this.FindControl<TeachingTip>("InferenceTeachingTip")
            ?? throw new InvalidOperationException("TeachingTip not found");
        // The handler is attached before the tip may be opened, so its button always works.
        teachingTip.ActionButtonClick += (_, _) =>
        {
            // Hide the tip
            teachingTip.IsOpen = false;
        };

        // A missing list box makes the chain below yield null, so no tip is shown; the cast throws
        // if an item isn't a BasePackage.
        var packagesListBox = this.FindControl<ListBox>("PackagesListBox");

        // Check if ComfyUI is in the package list
        var selectedItem = packagesListBox
            ?.Items.Cast<BasePackage>()
            .FirstOrDefault(p => p is ComfyUI);

        if (selectedItem is not null)
        {
            // If the item's container isn't a ListBoxItem, the target becomes null.
            teachingTip.Target =
                packagesListBox?.ContainerFromItem(selectedItem) as ListBoxItem;

            teachingTip.IsOpen = true;
        }
    }
}
