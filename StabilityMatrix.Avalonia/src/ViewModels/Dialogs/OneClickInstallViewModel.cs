/*
 * Install picks a free name, finds a version through GitHub and hands both to PackageInstaller. It
 * feeds progress reports into the header, the bar and the indeterminate flag, and output lines
 * into SubFooterText. Success stores InstalledPackage and closes with the primary result; any
 * exception shows its message and brings the install button back for another try.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Models.Progress;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The one-click installer: installs the selected package (its newest release, else its main
/// branch's newest commit) through the package installer's steps, showing each step and the
/// progress, and closes with Primary once it is installed; Skip Setup closes it with nothing installed.
/// </summary>
[View(typeof(OneClickInstallDialog))]
public partial class OneClickInstallViewModel(IPackageFactory packageFactory, PackageInstaller packageInstaller, GithubApiClient githubApi)
    : ContentDialogViewModelBase
{
    [ObservableProperty]
    private string headerText = Resources.Text_WelcomeToStabilityMatrix;

    [ObservableProperty]
    private string subHeaderText = Resources.Text_OneClickInstaller_SubHeader;

    [ObservableProperty]
    private string subFooterText = "";

    [ObservableProperty]
    private bool showInstallButton = true;

    [ObservableProperty]
    private bool showInstallProgress;

    [ObservableProperty]
    private bool isIndeterminate;

    [ObservableProperty]
    private double oneClickInstallProgress;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredPackages))]
    private bool showIncompatiblePackages;

    /// <summary>
    /// InstallCommand's enabled state follows this property, through CanInstall.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InstallCommand))]
    private BasePackage? selectedPackage;

    public IReadOnlyList<BasePackage> FilteredPackages =>
        packageFactory.GetAllAvailablePackages().Where(p => ShowIncompatiblePackages || p.IsCompatible).ToList();

    /// <summary>
    /// The package installed here, once it is.
    /// </summary>
    public InstalledPackage? InstalledPackage { get; private set; }

    [RelayCommand(CanExecute = nameof(CanInstall))]
    private async Task Install()
    {
        var package = SelectedPackage!;
        ShowInstallButton = false;
        ShowInstallProgress = true;
        HeaderText = $"Installing {package.DisplayName}";
        // Progress<T> runs the handler on the context it was created on. A report without a
        // message keeps the current text.
        var progress = new Progress<ProgressReport>(report =>
        {
            SubHeaderText = report.Message ?? SubHeaderText;
            IsIndeterminate = report.IsIndeterminate;
            OneClickInstallProgress = report.Percentage;
        });
        try
        {
            var name = package.DisplayName;
            // Numbers from 2 until a name is free, so with "ComfyUI" and "ComfyUI 2" taken it
            // picks "ComfyUI 3".
            for (var i = 2; packageInstaller.IsNameTaken(name); i++)
                name = $"{package.DisplayName} {i}";
            // The version lookup sits inside the try, so a GitHub failure is reported like an
            // install failure.
            InstalledPackage = await packageInstaller.Install(package, name, await NewestVersion(package), progress: progress, onOutput: line => SubFooterText = line);
            OnPrimaryButtonClick();
        }
        catch (Exception e)
        {
            HeaderText = $"Could not install {package.DisplayName}";
            SubHeaderText = e.Message;
            ShowInstallProgress = false;
            ShowInstallButton = true;
        }
    }

    private bool CanInstall() => SelectedPackage is not null;

    private async Task<InstalledPackageVersion> NewestVersion(BasePackage package)
    {
        // Takes the first release in the list the client returns.
        if ((await githubApi.GetAllReleases(package.Author, package.Repository)).FirstOrDefault() is { } release)
            return new InstalledPackageVersion { InstalledReleaseVersion = release.TagName };
        var branches = await githubApi.GetAllBranches(package.Author, package.Repository);
        // Prefers a branch named "main" and otherwise takes the first one listed. An empty branch
        // list throws, which Install reports as a failure.
        var branch = (branches.FirstOrDefault(b => b.TagName == "main") ?? branches[0]).TagName;
        // perPage: 1 asks for only the newest commit; if none is returned, the SHA stays null.
        var commits = await githubApi.GetAllCommits(package.Author, package.Repository, branch, perPage: 1);
        return new InstalledPackageVersion { InstalledBranch = branch, InstalledCommitSha = commits.FirstOrDefault()?.Sha };
    }

    /// <summary>
    /// Only closes the dialog with the close result, leaving InstalledPackage null.
    /// </summary>
    [RelayCommand]
    private void ToggleAdvancedMode() => OnCloseButtonClick();

    [RelayCommand]
    private Task InstallComfyForInference()
    {
        // Keeps the current selection when no ComfyUI package is available, then installs only if
        // a package is selected.
        SelectedPackage = packageFactory.GetAllAvailablePackages().OfType<ComfyUI>().FirstOrDefault() ?? SelectedPackage;
        return CanInstall() ? Install() : Task.CompletedTask;
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.FullSizeDesired = true;
        return dialog;
    }
}
