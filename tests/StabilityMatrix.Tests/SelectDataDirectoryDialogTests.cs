/*
 * Tests SelectDataDirectoryViewModel, once through its view in a headless window and once
 * directly. Each test uses a new SettingsManager, so choosing a folder leaves the app's own
 * services alone. The status text, validity flags and Continue action follow whichever path is
 * set, whether typed into the TextBox or assigned to DataDirectory.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

public class SelectDataDirectoryDialogTests
{
    /// <summary>
    /// A path under temp that does not exist yet.
    /// </summary>
    private static string NewTempPath() => Path.Combine(Path.GetTempPath(), "sm-datadir-" + Guid.NewGuid().ToString("N"));

    [AvaloniaFact]
    public void TypedWritableFolder_IsChecked_AndContinueSetsItAsTheDataFolder()
    {
        var settingsManager = new SettingsManager();
        var viewModel = new SelectDataDirectoryViewModel(settingsManager);
        var window = new Window { Content = ViewLocator.GetView(viewModel) };
        window.Show();
        // Runs queued UI work so the view is loaded and bound before it is searched.
        Dispatcher.UIThread.RunJobs();
        FAContentDialogResult? result = null;
        // Continue reports its result through this event.
        viewModel.CloseDialogRequested += (_, r) => result = r;

        var folder = NewTempPath();
        window.GetVisualDescendants().OfType<TextBox>().Single().Text = folder;
        // Lets the binding pass the typed text to the view model and the status text update.
        Dispatcher.UIThread.RunJobs();
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("The folder will be created", texts);
        var continueButton = window.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Continue"));
        Assert.True(continueButton.IsEffectivelyEnabled);

        // Runs the command directly; it closes with Primary, sets the library folder to the full
        // path and creates the folder.
        continueButton.Command!.Execute(null);
        Assert.Equal(FAContentDialogResult.Primary, result);
        Assert.Equal(Path.GetFullPath(folder), settingsManager.LibraryDir.FullPath);
        Assert.True(Directory.Exists(folder));
        window.Close();
    }

    [AvaloniaFact]
    public void Validation_RejectsUnusablePaths_WarnsOfTempFolders_AndPortableModeUsesDataBesideTheProgram()
    {
        var settingsManager = new SettingsManager();
        var viewModel = new SelectDataDirectoryViewModel(settingsManager);

        // A folder below a file cannot be made; Continue then does nothing.
        var file = Path.GetTempFileName();
        // GetTempFileName makes a real file, so a folder beneath it cannot be made.
        viewModel.DataDirectory = Path.Combine(file, "Data");
        Assert.False(viewModel.IsDirectoryValid);
        Assert.Equal("The folder cannot be created here", viewModel.DirectoryStatusText);
        // With an invalid path, the primary action leaves the library folder unset.
        viewModel.OnPrimaryButtonClick();
        Assert.False(settingsManager.IsLibraryDirSet);

        // A relative path is not valid either.
        viewModel.DataDirectory = "relative/Data";
        Assert.False(viewModel.IsDirectoryValid);

        // An existing folder in the temp folder is usable, with the temp warning.
        var folder = Directory.CreateDirectory(NewTempPath()).FullName;
        viewModel.DataDirectory = folder;
        Assert.True(viewModel.IsDirectoryValid);
        Assert.Equal("The folder can be used", viewModel.DirectoryStatusText);
        Assert.True(viewModel.IsInTempFolder);
        Assert.False(viewModel.IsInOneDrive);
        Assert.Empty(Directory.GetFiles(folder)); // the write check leaves nothing behind

        // Portable mode selects Data beside the program's base directory instead of the typed
        // folder, and that counts as valid.
        viewModel.IsPortableMode = true;
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Data"), viewModel.SelectedDirectory);
        Assert.True(viewModel.IsDirectoryValid);
    }
}
