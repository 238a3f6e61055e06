using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Confirms deleting an installed package: Delete is enabled once the package's name is typed,
/// and deletes its folder and record.
/// </summary>
[View(typeof(ConfirmPackageDeleteDialog))]
public partial class ConfirmPackageDeleteDialogViewModel(PackageInstaller packageInstaller) : ContentDialogViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ExpectedPackageName), nameof(PackageVersion), nameof(DeleteDirectoryPath), nameof(IsValid))]
    private InstalledPackage package = new();

    public string ExpectedPackageName => Package.DisplayName;

    public string PackageVersion => Package.Version.DisplayVersion;

    public string DeleteDirectoryPath => Package.FullPath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string confirmPackageName = "";

    public bool IsValid => ConfirmPackageName == ExpectedPackageName;

    [RelayCommand]
    private Task CopyExpectedPackageName() =>
        App.MainWindow?.Clipboard?.SetTextAsync(ExpectedPackageName) ?? Task.CompletedTask;

    public override async void OnPrimaryButtonClick()
    {
        if (await Delete())
            base.OnPrimaryButtonClick();
    }

    /// <summary>
    /// Deletes the package when its name is typed; false when it is not.
    /// </summary>
    public async Task<bool> Delete()
    {
        if (!IsValid)
            return false;
        await packageInstaller.Delete(Package);
        return true;
    }
}
