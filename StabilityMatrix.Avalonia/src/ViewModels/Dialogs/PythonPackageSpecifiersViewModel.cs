using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Python;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// A package's pip overrides (rows of action, package, constraint, version) to add and remove; the
/// caller loads them from the installed package and saves what <see cref="GetSpecifiers"/> gives.
/// </summary>
[View(typeof(PythonPackageSpecifiersDialog))]
public partial class PythonPackageSpecifiersViewModel : ContentDialogViewModelBase
{
    [ObservableProperty]
    private string? message;

    [ObservableProperty]
    private string? infoTitle;

    [ObservableProperty]
    private string? infoPipCacheText;

    [ObservableProperty]
    private Uri? infoUrl;

    public SpecifierCollection PackageSpecifierOverrides { get; } = [];

    public void LoadSpecifiers(IEnumerable<PipPackageSpecifierOverride> specifiers)
    {
        PackageSpecifierOverrides.Clear();
        foreach (var specifier in specifiers)
            PackageSpecifierOverrides.Add(PythonPackageSpecifiersItem.FromOverride(specifier));
    }

    /// <summary>
    /// The rows that name a package, as overrides.
    /// </summary>
    public List<PipPackageSpecifierOverride> GetSpecifiers() =>
        PackageSpecifierOverrides
            .Where(item => !string.IsNullOrWhiteSpace(item.PackageName))
            .Select(item => item.ToOverride())
            .ToList();

    [RelayCommand]
    private void AddPackageSpecifier() => PackageSpecifierOverrides.Add(new PythonPackageSpecifiersItem());

    [RelayCommand]
    private void RemovePackageSpecifier(int index)
    {
        if (index >= 0 && index < PackageSpecifierOverrides.Count)
            PackageSpecifierOverrides.RemoveAt(index);
    }

    public override FAContentDialog GetDialog()
    {
        var dialog = base.GetDialog();
        dialog.PrimaryButtonText = Resources.Action_Save;
        dialog.CloseButtonText = Resources.Action_Cancel;
        dialog.DefaultButton = FAContentDialogButton.Primary;
        return dialog;
    }

    /// <summary>
    /// The rows, with the IsReadOnly that the grid's Remove button reads.
    /// </summary>
    public class SpecifierCollection : ObservableCollection<PythonPackageSpecifiersItem>
    {
        public bool IsReadOnly => false;
    }
}
