using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// A package of the Python environment: what pip lists, and once selected, what pip show tells of
/// it and the versions the index has, one of which the user may choose instead of the installed one.
/// </summary>
public partial class PythonPackagesItemViewModel(PipPackageInfo package) : ObservableObject
{
    public PipPackageInfo Package { get; } = package;

    /// <summary>
    /// The versions to choose from, newest first (the installed one among them).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanUpgrade), nameof(CanDowngrade))]
    private string[] availableVersions = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanUpgrade), nameof(CanDowngrade))]
    private string? selectedVersion;

    [ObservableProperty]
    private PipShowResult? details;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? errorMessage;

    public bool HasError => ErrorMessage is not null;

    public bool CanUpgrade => VersionOrder() < 0;

    public bool CanDowngrade => VersionOrder() > 0;

    /// <summary>
    /// Below zero when the chosen version is newer than the installed one, above when older.
    /// </summary>
    private int VersionOrder()
    {
        var installed = Array.IndexOf(AvailableVersions, Package.Version);
        var selected = SelectedVersion is null ? -1 : Array.IndexOf(AvailableVersions, SelectedVersion);
        return installed < 0 || selected < 0 ? 0 : selected - installed;
    }
}
