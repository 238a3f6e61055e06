using CommunityToolkit.Mvvm.ComponentModel;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Shown when inference needs ComfyUI and no server is connected: offers to connect (its primary
/// button), or, with installed packages, to launch one.
/// </summary>
[View(typeof(InferenceConnectionHelpDialog))]
public partial class InferenceConnectionHelpViewModel : ContentDialogViewModelBase
{
    /// <summary>
    /// The installed packages that could serve inference; none are listed until packages can be
    /// launched from here.
    /// </summary>
    public IReadOnlyList<InstalledPackage> InstalledPackages { get; init; } = [];

    [ObservableProperty]
    private InstalledPackage? selectedPackage;

    public bool IsLaunchMode => InstalledPackages.Count > 0;

    public bool IsInstallMode => false;

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.PrimaryButtonText = "Connect";
        dialog.CloseButtonText = "Cancel";
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }
}
