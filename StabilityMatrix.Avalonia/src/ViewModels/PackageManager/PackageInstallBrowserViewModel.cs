using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.PackageManager;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Packages;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// The packages the program offers, by category, filtered by a search shared by the tabs;
/// choosing one opens its install page.
/// </summary>
[View(typeof(PackageInstallBrowserView))]
public partial class PackageInstallBrowserViewModel(
    IPackageFactory packageFactory,
    IServiceProvider serviceProvider,
    INavigationService<PackageManagerViewModel> navigationService
) : ViewModelBase
{
    /// <summary>
    /// The search and this toggle both re-raise all three lists, which are computed again on every
    /// read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AvailablePackages), nameof(AvailableTrainingPackages), nameof(AvailableLegacyPackages))]
    private string searchQuery = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AvailablePackages), nameof(AvailableTrainingPackages), nameof(AvailableLegacyPackages))]
    private bool showIncompatiblePackages;

    public IEnumerable<BasePackage> AvailablePackages => Filter(PackageType.Inference);

    public IEnumerable<BasePackage> AvailableTrainingPackages => Filter(PackageType.Training);

    public IEnumerable<BasePackage> AvailableLegacyPackages => Filter(PackageType.Legacy);

    /// <summary>
    /// The query is read from the factory on each access. A blank query keeps everything. Otherwise
    /// the display name or author must contain it, ignoring case.
    /// </summary>
    private List<BasePackage> Filter(PackageType type) =>
        packageFactory
            .GetAllAvailablePackages()
            .Where(p => p.Type == type && (ShowIncompatiblePackages || p.IsCompatible))
            .Where(p =>
                string.IsNullOrWhiteSpace(SearchQuery)
                || p.DisplayName.Contains(SearchQuery, StringComparison.OrdinalIgnoreCase)
                || p.Author.Contains(SearchQuery, StringComparison.OrdinalIgnoreCase)
            )
            .ToList();

    public void ClearSearchQuery() => SearchQuery = "";

    /// <summary>
    /// The package is passed as a constructor argument next to the injected services.
    /// </summary>
    public void OnPackageSelected(BasePackage package) =>
        navigationService.NavigateTo(ActivatorUtilities.CreateInstance<PackageInstallDetailViewModel>(serviceProvider, package));
}
