/*
 * Builds the model browser's tab pages from three site page view models, each shown through the
 * view that ViewLocator finds for it.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels;

/// <summary>
/// The model browser: one tab for each model site.
/// </summary>
[View(typeof(CheckpointBrowserPage))]
public partial class CheckpointBrowserViewModel : PageViewModelBase
{
    public override string Title => "Model Browser";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Find };

    /// <summary>
    /// Filled once in the constructor, so every tab's view is created when the browser is built
    /// rather than when the tab is first chosen.
    /// </summary>
    public IReadOnlyList<TabItem> Pages { get; }

    [ObservableProperty]
    private TabItem? selectedPage;

    public CheckpointBrowserViewModel(
        HuggingFacePageViewModel huggingFacePage,
        OpenModelDbBrowserViewModel openModelDbBrowser,
        CivArchiveBrowserViewModel civArchiveBrowser
    )
    {
        // The tab order follows this list: Hugging Face, OpenModelDB, then CivArchive, each headed
        // by its page's Title.
        Pages =
        [
            new TabItem { Header = huggingFacePage.Title, Content = ViewLocator.GetView(huggingFacePage) },
            new TabItem { Header = openModelDbBrowser.Title, Content = ViewLocator.GetView(openModelDbBrowser) },
            new TabItem { Header = civArchiveBrowser.Title, Content = ViewLocator.GetView(civArchiveBrowser) },
        ];
        // The first tab, Hugging Face, is selected when the browser opens.
        SelectedPage = Pages[0];
    }
}
