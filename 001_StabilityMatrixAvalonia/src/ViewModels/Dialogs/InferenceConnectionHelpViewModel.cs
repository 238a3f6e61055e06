using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Shown when inference needs ComfyUI and no server is connected: offers to connect (its primary
/// button), or, with installed packages, to launch one.
/// </summary>
[View(typeof(InferenceConnectionHelpDialog))]
public partial class InferenceConnectionHelpViewModel(ISettingsManager settingsManager, IServiceProvider services)
    : ContentDialogViewModelBase
{
    /// <summary>
    /// The installed packages that could serve inference: the chosen one is launched on the launch page.
    /// </summary>
    public IReadOnlyList<InstalledPackage> InstalledPackages { get; init; } = settingsManager.Settings.InstalledPackages;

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
        if (IsLaunchMode)
        {
            SelectedPackage ??= InstalledPackages[0];
            dialog.SecondaryButtonText = "Launch";
            dialog.SecondaryButtonCommand = new RelayCommand(
                () => services.GetRequiredService<LaunchPageViewModel>().LaunchPackage(SelectedPackage!)
            );
        }
        return dialog;
    }
}
