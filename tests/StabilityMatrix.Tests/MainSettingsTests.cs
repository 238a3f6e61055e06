/*
 * Tests the main settings page through the MainSettingsViewModel from App.Services and the view
 * that ViewLocator gives for it, shown in a headless window. Settings persist beyond each test, so
 * every test sets back the values it changed before closing its window. Reread loads settings
 * through a new SettingsManager on the app's LibraryDir, so assertions check what that directory
 * holds rather than the app manager's in-memory object. The update check test builds its own
 * provider and view model so the check fails against an address that does not answer.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;
using StabilityMatrix.Core.Updater;

namespace StabilityMatrix.Tests;

public class MainSettingsTests
{
    /// <summary>
    /// Resolved from App.Services on each read; the first test keeps it in a local for its several
    /// steps.
    /// </summary>
    private static MainSettingsViewModel ViewModel => App.Services.GetRequiredService<MainSettingsViewModel>();

    private static Settings Reread()
    {
        // A separate manager, given the running app's LibraryDir, so the Settings it returns come
        // from that directory and not from the app's manager object.
        var manager = new SettingsManager();
        manager.SetLibraryDir(App.Services.GetRequiredService<ISettingsManager>().LibraryDir);
        return manager.Settings;
    }

    private static Window Show()
    {
        var window = new Window { Width = 1000, Height = 800, Content = ViewLocator.GetView(ViewModel) };
        window.Show();
        // Runs queued dispatcher work so the view's bindings and loaded handlers have taken effect
        // before the test inspects the window.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    [AvaloniaFact]
    public void MainPage_ChangesAreSavedAndReadBack_NumberFormatShowsItsSample()
    {
        var window = Show();
        var viewModel = ViewModel;
        // The first toggle item drives CheckForUpdatesOnStart, as the reread assertion below
        // checks.
        viewModel.ToggleItems[0].IsChecked = false;
        viewModel.SelectedNumberFormatMode = NumberFormatMode.InvariantCulture;
        window.UpdateLayout();

        var saved = Reread();
        Assert.False(saved.CheckForUpdatesOnStart);
        Assert.Equal(NumberFormatMode.InvariantCulture, saved.NumberFormatMode);
        // Text is joined from the Run inlines rather than TextBlock.Text; a block with no inlines
        // gives an empty string.
        var texts = window
            .GetVisualDescendants()
            .OfType<TextBlock>()
            .Select(t => string.Concat(t.Inlines?.OfType<Run>().Select(r => r.Text) ?? []));
        Assert.Contains("Invariant - 1,234,567.89  05/20/2024", texts);
        Assert.Equal("1,234.5", 1234.5.ToString("N1")); // the program's numbers follow the mode

        // Restores the defaults, which the settings keep for later tests.
        viewModel.SelectedNumberFormatMode = NumberFormatMode.Default;
        viewModel.ToggleItems[0].IsChecked = true;
        window.Close();
        window.Content = null;
    }

    [AvaloniaFact]
    public void Language_UnknownOneIsNotApplied_SystemSampleStaysTheSystems_OpenListFollowsTheLanguage()
    {
        var before = CultureInfo.CurrentUICulture;
        // ApplyCulture returns false for a name that is not a culture and leaves CurrentUICulture
        // as it was.
        Assert.False(MainSettingsViewModel.ApplyCulture(new Settings { Language = "no such language!" }));
        Assert.Equal(before, CultureInfo.CurrentUICulture);

        var window = Show();
        // The number format combo is the only ComboBox whose ItemsSource is a sequence of
        // NumberFormatMode.
        var numberFormat = window.GetVisualDescendants().OfType<ComboBox>().Single(c => c.ItemsSource is IEnumerable<NumberFormatMode>);
        string Sample(string name) // as the opened list shows it
        {
            numberFormat.IsDropDownOpen = true;
            window.UpdateLayout();
            var text = numberFormat.GetRealizedContainers().OfType<ComboBoxItem>().SelectMany(i => i.GetVisualDescendants().OfType<TextBlock>())
                .Select(t => string.Concat(t.Inlines?.OfType<Run>().Select(r => r.Text) ?? [])).Single(t => t.StartsWith(name + " - "));
            numberFormat.IsDropDownOpen = false;
            window.UpdateLayout();
            return text;
        }
        // Captured before the language changes, so the later comparison shows the System default
        // entry does not follow the language.
        var system = Sample("System default");

        ViewModel.SelectedNumberFormatMode = NumberFormatMode.CurrentCulture;
        ViewModel.SelectedLanguage = CultureInfo.GetCultureInfo("de-DE");
        // With CurrentCulture mode and de-DE, 1234.5 formats with a dot for grouping and a comma
        // for decimals.
        Assert.Equal("1.234,5", 1234.5.ToString("N1"));
        Assert.Equal("Language - 1.234.567,89  20.05.2024", Sample("Language"));
        Assert.Equal(system, Sample("System default"));
        // Changing the language leaves the combo's selection on CurrentCulture.
        Assert.Equal(NumberFormatMode.CurrentCulture, numberFormat.SelectedItem);

        ViewModel.SelectedLanguage = CultureInfo.GetCultureInfo("en-US");
        ViewModel.SelectedNumberFormatMode = NumberFormatMode.Default;
        window.Close();
        window.Content = null;
    }

    [AvaloniaFact]
    public async Task CheckForUpdates_AServerThatDoesNotAnswer_IsReportedAsAFailedCheck()
    {
        var settingsManager = App.Services.GetRequiredService<ISettingsManager>();
        var services = new ServiceCollection()
            .AddSingleton(new UpdateViewModel(new UpdateHelper(new HttpClient(), new Uri("http://127.0.0.1:1")), settingsManager))
            .BuildServiceProvider();
        var window = new Window { Width = 1000, Height = 800 };
        window.Show();

        // Started but not awaited; the command shows a dialog, which the test finds, checks and
        // hides before awaiting the task.
        var checking = new MainSettingsViewModel(settingsManager, services).CheckForUpdatesCommand.ExecuteAsync(window);
        await Wait.Until(() => window.GetVisualDescendants().OfType<FAContentDialog>().Any(), window);
        var dialog = window.GetVisualDescendants().OfType<FAContentDialog>().Single();
        Assert.Equal("Update check failed", dialog.Title);
        dialog.Hide();
        await checking;
        window.Close();
    }

    [AvaloniaFact]
    public async Task PropertyGrid_EditsTheSettings_SaveKeepsTheChange()
    {
        var window = Show();
        var before = Reread().IsImageViewerPixelGridEnabled;
        var editing = ViewModel.EditSettingsCommand.ExecuteAsync(window);
        // Polls up to 300 times at 10 ms, about three seconds, for the property grid dialog to
        // appear.
        for (var i = 0; i < 300 && !window.GetVisualDescendants().OfType<BetterPropertyGrid>().Any(); i++)
            await Task.Delay(10);

        var grid = window.GetVisualDescendants().OfType<BetterPropertyGrid>().Single();
        // Each row's Tag holds the name of the settings property it edits.
        var row = grid.GetVisualDescendants().OfType<Grid>().Single(r => r.Tag as string == "IsImageViewerPixelGridEnabled");
        row.GetVisualDescendants().OfType<ToggleSwitch>().Single().IsChecked = !before;
        grid.GetVisualDescendants().OfType<Grid>().Single(r => r.Tag as string == "Language").GetVisualDescendants().OfType<TextBox>().Single().Text = "fr-FR";
        // Editing the grid alone does not change the app's live settings.
        Assert.Equal(before, App.Services.GetRequiredService<ISettingsManager>().Settings.IsImageViewerPixelGridEnabled);
        ((PropertyGridViewModel)grid.FindAncestorOfType<ItemsControl>()!.DataContext!).OnPrimaryButtonClick();
        await editing;

        Assert.Equal(!before, Reread().IsImageViewerPixelGridEnabled);
        string? language = null; // as the UI thread has it outside this test's flow
        using (ExecutionContext.SuppressFlow())
            Dispatcher.UIThread.Post(() => language = CultureInfo.CurrentUICulture.Name);
        await Wait.Until(() => language is not null);
        Assert.Equal("fr-FR", language);
        // Restores the language the test changed.
        ViewModel.SelectedLanguage = CultureInfo.GetCultureInfo("en-US");
        window.Close();
        window.Content = null;
    }
}
