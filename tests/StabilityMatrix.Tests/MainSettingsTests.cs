using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

public class MainSettingsTests
{
    private static MainSettingsViewModel ViewModel => App.Services.GetRequiredService<MainSettingsViewModel>();

    private static Settings Reread()
    {
        var manager = new SettingsManager();
        manager.SetLibraryDir(App.Services.GetRequiredService<ISettingsManager>().LibraryDir);
        return manager.Settings;
    }

    private static Window Show()
    {
        var window = new Window { Width = 1000, Height = 800, Content = ViewLocator.GetView(ViewModel) };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    [AvaloniaFact]
    public void MainPage_ChangesAreSavedAndReadBack_NumberFormatShowsItsSample()
    {
        var window = Show();
        var viewModel = ViewModel;
        viewModel.ToggleItems[0].IsChecked = false;
        viewModel.SelectedNumberFormatMode = NumberFormatMode.InvariantCulture;
        window.UpdateLayout();

        var saved = Reread();
        Assert.False(saved.CheckForUpdatesOnStart);
        Assert.Equal(NumberFormatMode.InvariantCulture, saved.NumberFormatMode);
        var texts = window
            .GetVisualDescendants()
            .OfType<TextBlock>()
            .Select(t => string.Concat(t.Inlines?.OfType<Run>().Select(r => r.Text) ?? []));
        Assert.Contains("Invariant - 1,234,567.89  05/20/2024", texts);
        Assert.Equal("1,234.5", 1234.5.ToString("N1")); // the program's numbers follow the mode

        viewModel.SelectedNumberFormatMode = NumberFormatMode.Default;
        viewModel.ToggleItems[0].IsChecked = true;
        window.Close();
        window.Content = null;
    }

    [AvaloniaFact]
    public async Task PropertyGrid_EditsTheSettings_SaveKeepsTheChange()
    {
        var window = Show();
        var before = Reread().IsImageViewerPixelGridEnabled;
        var editing = ViewModel.EditSettingsCommand.ExecuteAsync(window);
        for (var i = 0; i < 300 && !window.GetVisualDescendants().OfType<BetterPropertyGrid>().Any(); i++)
            await Task.Delay(10);

        var grid = window.GetVisualDescendants().OfType<BetterPropertyGrid>().Single();
        var row = grid.GetVisualDescendants().OfType<Grid>().Single(r => r.Tag as string == "IsImageViewerPixelGridEnabled");
        row.GetVisualDescendants().OfType<ToggleSwitch>().Single().IsChecked = !before;
        Assert.Equal(before, App.Services.GetRequiredService<ISettingsManager>().Settings.IsImageViewerPixelGridEnabled);
        ((PropertyGridViewModel)grid.FindAncestorOfType<ItemsControl>()!.DataContext!).OnPrimaryButtonClick();
        await editing;

        Assert.Equal(!before, Reread().IsImageViewerPixelGridEnabled);
        window.Close();
        window.Content = null;
    }
}
