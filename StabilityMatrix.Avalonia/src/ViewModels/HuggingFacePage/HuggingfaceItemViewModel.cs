/*
 * A card of the curated list, ticked by its own command or by its category. Every change of
 * IsSelected calls the owner's callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models.Api.HuggingFace;

namespace StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

/// <summary>
/// A card of the curated list: ticked for import unless all its files are installed.
/// </summary>
public partial class HuggingfaceItemViewModel(HuggingfaceItem item, Uri siteUrl, Action onSelectionChanged)
    : ViewModelBase
{
    public HuggingfaceItem Item => item;

    public string RepoUrl { get; } = new Uri(siteUrl, item.RepositoryPath).ToString();

    /// <summary>
    /// With a license path such as "LICENSE.md", the link points at that file on the repository's
    /// main branch; without one it falls back to the repository page.
    /// </summary>
    public string LicenseUrl =>
        item.LicensePath is null ? RepoUrl : $"{RepoUrl}/blob/main/{item.LicensePath}";

    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isInstalled;

    [RelayCommand]
    private void ToggleSelected() => IsSelected = !IsSelected;

    partial void OnIsSelectedChanged(bool value) => onSelectionChanged();
}
