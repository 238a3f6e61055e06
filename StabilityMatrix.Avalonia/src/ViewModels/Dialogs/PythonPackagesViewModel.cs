using AsyncAwaitBestPractices;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// The packages of an installed package's Python environment, as pip lists them: search, details of
/// the selected one (pip show, and its versions from the index), install, change version, uninstall.
/// </summary>
[View(typeof(PythonPackagesDialog))]
public partial class PythonPackagesViewModel(PyPiApiClient pyPiApiClient, INotificationService notificationService)
    : ContentDialogViewModelBase
{
    private IReadOnlyList<PythonPackagesItemViewModel> availablePackages = [];

    /// <summary>
    /// The environment's folder (the installed package's venv).
    /// </summary>
    public DirectoryPath? VenvPath { get; set; }

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string? searchQuery;

    [ObservableProperty]
    private IReadOnlyList<PythonPackagesItemViewModel> filteredAvailablePackages = [];

    [ObservableProperty]
    private PythonPackagesItemViewModel? selectedItem;

    private PyVenvRunner Venv => new(VenvPath ?? throw new InvalidOperationException("No Python environment given"));

    public override void OnLoaded() => Refresh().SafeFireAndForget();

    partial void OnSearchQueryChanged(string? value) => Filter();

    partial void OnSelectedItemChanged(PythonPackagesItemViewModel? value)
    {
        if (value is { Details: null, IsLoading: false })
            LoadDetailsAsync(value).SafeFireAndForget();
    }

    private void Filter() =>
        FilteredAvailablePackages = string.IsNullOrWhiteSpace(SearchQuery)
            ? availablePackages
            : availablePackages
                .Where(item => item.Package.PackageName.Contains(SearchQuery.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();

    /// <summary>
    /// Lists the environment's packages again (pip list); the selection stays on the same package.
    /// A failure is shown as a notification.
    /// </summary>
    [RelayCommand]
    private async Task Refresh()
    {
        var selectedName = SelectedItem?.Package.PackageName;
        IsLoading = true;
        try
        {
            var result = (await Venv.Run(["-m", "pip", "list", "--format=json"])).EnsureSuccess("pip list");
            availablePackages = PipPackageInfo.ParseList(result.Output)
                .OrderBy(p => p.PackageName, StringComparer.OrdinalIgnoreCase)
                .Select(p => new PythonPackagesItemViewModel(p))
                .ToList();
            Filter();
            SelectedItem =
                FilteredAvailablePackages.FirstOrDefault(item => item.Package.PackageName == selectedName)
                ?? FilteredAvailablePackages.FirstOrDefault();
        }
        catch (Exception e)
        {
            notificationService.Show("pip", e.Message, NotificationType.Error);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// What pip show tells of the package, and the versions the index has (the installed one chosen).
    /// </summary>
    private async Task LoadDetailsAsync(PythonPackagesItemViewModel item)
    {
        item.IsLoading = true;
        try
        {
            var show = (await Venv.Run(["-m", "pip", "show", item.Package.PackageName])).EnsureSuccess("pip show");
            var versions = await pyPiApiClient.GetVersionsAsync(item.Package.PackageName);
            item.AvailableVersions = versions.Contains(item.Package.Version) ? [.. versions] : [item.Package.Version, .. versions];
            item.SelectedVersion = item.Package.Version;
            item.Details = PipShowResult.Parse(show.Output);
            item.ErrorMessage = null;
        }
        catch (Exception e)
        {
            item.ErrorMessage = e.Message;
        }
        finally
        {
            item.IsLoading = false;
        }
    }

    /// <summary>
    /// pip install of the requirement(s) the user typed ("name" or "name==version"), from the index
    /// the program reads; then the list again.
    /// </summary>
    public Task InstallPackage(string requirement) =>
        RunPip(() => Venv.PipInstall([.. requirement.Split(' ', StringSplitOptions.RemoveEmptyEntries), .. pyPiApiClient.PipIndexArgs]));

    /// <summary>
    /// Asks for a package to install.
    /// </summary>
    [RelayCommand]
    private async Task ShowAddPackageDialog()
    {
        var textBox = new TextBox { Watermark = "numpy==1.26.4", MinWidth = 300 };
        var dialog = new FAContentDialog
        {
            Title = Resources.Action_AddPackage,
            Content = textBox,
            PrimaryButtonText = Resources.Action_Install,
            CloseButtonText = Resources.Action_Cancel,
            DefaultButton = FAContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() == FAContentDialogResult.Primary && !string.IsNullOrWhiteSpace(textBox.Text))
            await InstallPackage(textBox.Text);
    }

    /// <summary>
    /// Installs the version chosen for the package (an upgrade or a downgrade).
    /// </summary>
    [RelayCommand]
    private Task ModifySelectedPackage(PythonPackagesItemViewModel? item) =>
        item is { SelectedVersion: { } version }
            ? InstallPackage($"{item.Package.PackageName}=={version}")
            : Task.CompletedTask;

    [RelayCommand]
    private async Task UninstallSelectedPackage()
    {
        if (SelectedItem is { } item)
            await RunPip(async () => (await Venv.Run(["-m", "pip", "uninstall", "-y", item.Package.PackageName])).EnsureSuccess("pip uninstall"));
    }

    /// <summary>
    /// Runs a pip command that changes the environment, then lists it again; a failure is shown as a notification.
    /// </summary>
    private async Task RunPip(Func<Task> pip)
    {
        IsLoading = true;
        try
        {
            await pip();
        }
        catch (Exception e)
        {
            notificationService.Show("pip", e.Message, NotificationType.Error);
        }
        finally
        {
            IsLoading = false;
        }
        await Refresh();
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.CloseButtonText = Resources.Action_Close;
        return dialog;
    }
}
