using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Packages;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The first start's package choice: a package card closes the dialog with that package chosen,
/// Skip Setup closes it with none.
/// </summary>
[View(typeof(NewOneClickInstallDialog))]
public partial class NewOneClickInstallViewModel(IPackageFactory packageFactory) : ContentDialogViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShownPackages))]
    private bool showIncompatiblePackages;

    /// <summary>
    /// The packages that run on this machine (all of them when asked), the easier ones first.
    /// </summary>
    public IReadOnlyList<BasePackage> ShownPackages =>
        packageFactory.GetAllAvailablePackages().Where(p => ShowIncompatiblePackages || p.IsCompatible).OrderBy(p => p.Difficulty).ToList();

    /// <summary>
    /// The package to install; null when setup was skipped.
    /// </summary>
    public BasePackage? ChosenPackage { get; private set; }

    [RelayCommand]
    private void Install(BasePackage package)
    {
        ChosenPackage = package;
        OnPrimaryButtonClick();
    }

    [RelayCommand]
    private void InstallComfyForInference()
    {
        if (packageFactory.GetAllAvailablePackages().OfType<ComfyUI>().FirstOrDefault() is { } comfy)
            Install(comfy);
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.FullSizeDesired = true;
        return dialog;
    }
}
