using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// An installed package's card: its name, kind and version, and what can be done with it.
/// </summary>
public partial class PackageCardViewModel(IPackageFactory packageFactory, IServiceProvider serviceProvider) : ViewModelBase
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(BasePackage))]
    private InstalledPackage? package;

    /// <summary>
    /// Its kind of package, when the program still offers it.
    /// </summary>
    public BasePackage? BasePackage => packageFactory.FindPackageByName(Package?.PackageName);

    /// <summary>
    /// Asks for the package's name and deletes its folder and record.
    /// </summary>
    [RelayCommand]
    private async Task Delete()
    {
        var confirm = serviceProvider.GetRequiredService<ConfirmPackageDeleteDialogViewModel>();
        confirm.Package = Package!;
        await confirm.GetDialog().ShowAsync();
    }

    /// <summary>
    /// Opens the package's extensions in the package manager's frame.
    /// </summary>
    [RelayCommand]
    private void OpenExtensions()
    {
        var extensions = serviceProvider.GetRequiredService<PackageExtensionBrowserViewModel>();
        extensions.Package = Package;
        serviceProvider.GetRequiredService<INavigationService<PackageManagerViewModel>>().NavigateTo(extensions);
    }

    /// <summary>
    /// Opens the launch page with this package selected and launches it.
    /// </summary>
    [RelayCommand]
    private void Launch() => serviceProvider.GetRequiredService<LaunchPageViewModel>().LaunchPackage(Package!);

    [RelayCommand]
    private Task OpenFolder() =>
        App.MainWindow?.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(Package!.FullPath)) ?? Task.CompletedTask;

    /// <summary>
    /// The packages of its Python environment (its venv folder).
    /// </summary>
    [RelayCommand]
    private async Task ShowPythonPackages()
    {
        var dialog = serviceProvider.GetRequiredService<PythonPackagesViewModel>();
        dialog.VenvPath = new DirectoryPath(Package!.FullPath).JoinDir("venv");
        await dialog.GetDialog().ShowAsync();
    }

    /// <summary>
    /// Edits its pip overrides; Save keeps them with the installed package.
    /// </summary>
    [RelayCommand]
    private async Task ShowPipOverrides()
    {
        var dialog = serviceProvider.GetRequiredService<PythonPackageSpecifiersViewModel>();
        dialog.LoadSpecifiers(Package!.PipOverrides);
        if (await dialog.GetDialog().ShowAsync() == FAContentDialogResult.Primary)
            serviceProvider.GetRequiredService<ISettingsManager>().Transaction(_ => Package.PipOverrides = dialog.GetSpecifiers());
    }
}
