/*
 * Resolves MainWindow from the app's services and shows it headlessly, then checks that the
 * navigation view lists a Model Browser item. It also checks that the frame opens on
 * CheckpointBrowserPage.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.Views;

namespace StabilityMatrix.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void MainWindow_ShowsNavigationShellWithPages()
    {
        var window = App.Services.GetRequiredService<MainWindow>();
        window.Show();

        var navigationView = window.GetVisualDescendants().OfType<FANavigationView>().Single();
        var items = navigationView.GetVisualDescendants().OfType<FANavigationViewItem>().ToList();
        Assert.Contains(items, i => i.Content as string == "Model Browser");

        // The first page opens in the frame through the navigation service.
        var frame = window.GetVisualDescendants().OfType<FAFrame>().Single();
        Assert.IsType<CheckpointBrowserPage>(frame.Content);
        // The page's DataContext being CheckpointBrowserViewModel shows the page was paired with
        // its view model.
        Assert.IsType<CheckpointBrowserViewModel>(((Control)frame.Content!).DataContext);
    }
}
