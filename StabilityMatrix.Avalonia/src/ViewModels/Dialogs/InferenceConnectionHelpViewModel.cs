using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Shown when inference needs ComfyUI and no server is connected: offers to connect (its primary
/// button), and with installed packages to launch one, or with none to install ComfyUI.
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

    /// <summary>
    /// The ComfyUI package that the package list offers, installed from here when no package is.
    /// </summary>
    private ComfyUI? ComfyPackage => services.GetRequiredService<IPackageFactory>().GetAllAvailablePackages().OfType<ComfyUI>().FirstOrDefault();

    public bool IsInstallMode => !IsLaunchMode && ComfyPackage is not null;

    /// <summary>
    /// Installs ComfyUI as the package manager does: its newest version, in the background with an
    /// item on the Progress page.
    /// </summary>
    public async Task InstallComfyAsync()
    {
        var install = ActivatorUtilities.CreateInstance<PackageInstallDetailViewModel>(services, ComfyPackage!);
        await install.LoadVersions();
        await install.InstallInBackgroundAsync();
    }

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
        else if (IsInstallMode)
        {
            dialog.SecondaryButtonText = "Install";
            dialog.SecondaryButtonCommand = new AsyncRelayCommand(InstallComfyAsync);
        }
        return dialog;
    }
}
