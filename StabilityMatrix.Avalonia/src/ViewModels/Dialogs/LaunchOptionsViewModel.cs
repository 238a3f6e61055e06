using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.LaunchOptions;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Packages;
using StabilityMatrix.Core.Services;
using OptionDefinition = StabilityMatrix.Core.Models.LaunchOptionDefinition;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// A package's launch options as cards (number, text, on/off, one of several) with a search; what is
/// set here is saved with the installed package and becomes the command line of its next launch.
/// </summary>
[View(typeof(LaunchOptionsDialog))]
public partial class LaunchOptionsViewModel(ISettingsManager settingsManager) : ContentDialogViewModelBase
{
    private IReadOnlyList<LaunchOptionCard> cards = [];

    private InstalledPackage? installedPackage;

    [ObservableProperty]
    private string cardTitle = "";

    [ObservableProperty]
    private bool isSearchBoxVisible = true;

    [ObservableProperty]
    private string? searchFilter;

    [ObservableProperty]
    private IReadOnlyList<LaunchOptionCard> filteredOptions = [];

    partial void OnSearchFilterChanged(string? value) => FilteredOptions = Filter();

    /// <summary>
    /// Shows the package's options with the values saved for it.
    /// </summary>
    public void Initialize(InstalledPackage package, BasePackage basePackage)
    {
        installedPackage = package;
        CardTitle = $"{package.DisplayName} Launch Options";
        var values = GetLaunchArgs(basePackage.LaunchOptions, package.LaunchArgs).ToDictionary(a => a.Name, a => a.OptionValue);
        cards = basePackage.LaunchOptions
            .Select(d => new LaunchOptionCard
            {
                Name = d.Name,
                Type = d.Type,
                Options = d.Options
                    .Select(flag => new LaunchOptions.LaunchOptionDefinition
                    {
                        Label = flag,
                        DefaultValue = d.DefaultValue,
                        GroupName = d.Name,
                        OptionValue = values.GetValueOrDefault(flag),
                    })
                    .ToList(),
            })
            .ToList();
        FilteredOptions = Filter();
    }

    /// <summary>
    /// Saves every flag with the value set in the dialog with the installed package.
    /// </summary>
    public void Save() =>
        settingsManager.Transaction(_ =>
            installedPackage!.LaunchArgs = cards
                .SelectMany(c => c.Options.Select(o => new LaunchOption { Name = o.Label, Type = c.Type, OptionValue = o.OptionValue }))
                .ToList()
        );

    private List<LaunchOptionCard> Filter() =>
        string.IsNullOrWhiteSpace(SearchFilter)
            ? cards.ToList()
            : cards
                .Where(c =>
                    c.Name.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase)
                    || c.Options.Any(o => o.Label.Contains(SearchFilter, StringComparison.OrdinalIgnoreCase))
                )
                .ToList();

    /// <summary>
    /// Each flag of the package's options with its saved value, or its initial value while none is saved.
    /// </summary>
    public static List<LaunchOption> GetLaunchArgs(IEnumerable<OptionDefinition> definitions, IReadOnlyList<LaunchOption>? saved) =>
        definitions
            .SelectMany(d => d.Options.Select(flag => new LaunchOption
            {
                Name = flag,
                Type = d.Type,
                OptionValue = saved is { Count: > 0 } ? saved.FirstOrDefault(s => s.Name == flag)?.OptionValue : d.InitialValue,
            }))
            .ToList();

    /// <summary>
    /// The command-line arguments of the options: a set on/off flag alone, a number or text after its flag.
    /// </summary>
    public static List<string> ToArguments(IEnumerable<LaunchOption> launchArgs) =>
        launchArgs
            .SelectMany(a => a.OptionValue switch
            {
                null or false => [],
                true => [a.Name],
                var value => new[] { a.Name, Convert.ToString(value, CultureInfo.InvariantCulture)! },
            })
            .ToList();
}
