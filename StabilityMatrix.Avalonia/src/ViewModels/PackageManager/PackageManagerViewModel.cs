using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.PackageManager;

/// <summary>
/// The package manager: a page with its own frame, which opens the installed packages first and
/// the install browser and detail pages over them.
/// </summary>
[View(typeof(PackageManagerPage))]
public class PackageManagerViewModel(MainPackageManagerViewModel mainPackageManager) : PageViewModelBase
{
    public override string Title => "Packages";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.AllApps };

    public MainPackageManagerViewModel MainPackageManager { get; } = mainPackageManager;
}
