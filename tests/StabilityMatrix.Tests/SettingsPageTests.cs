/*
 * Tests the settings page and its sub-pages through the app's shared services, checking each saved
 * change by reading the settings afresh from the data folder. The first test opens
 * SettingsViewModel in a headless window and moves its FAFrame by setting CurrentPage. The second
 * sets a notification option and shows that INotificationService follows it.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Settings;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Models.Settings;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

public class SettingsPageTests
{
    /// <summary>
    /// Shorthand for resolving a service from the running app.
    /// </summary>
    private static T Get<T>()
        where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>
    /// The settings as a fresh start of the program reads them from the data folder.
    /// </summary>
    private static Settings Reread()
    {
        var manager = new SettingsManager();
        manager.SetLibraryDir(Get<ISettingsManager>().LibraryDir);
        return manager.Settings;
    }

    [AvaloniaFact]
    public void SettingsPage_OpensSubPagesInItsFrame_InferenceChangesAreSavedAndReadBack()
    {
        var settingsPage = Get<SettingsViewModel>();
        var window = new Window { Content = ViewLocator.GetView(settingsPage) };
        window.Show();
        Dispatcher.UIThread.RunJobs(); // the page opens its first sub-page once loaded
        var frame = window.GetVisualDescendants().OfType<FAFrame>().Single();
        Assert.IsType<MainSettingsPage>(frame.Content);

        var inference = Get<InferenceSettingsViewModel>();
        // Setting CurrentPage puts the inference page in the frame; no save call follows the
        // changes below, so Reread shows they are written as they are made.
        settingsPage.CurrentPage = inference;
        // Flipped, so the check holds whatever the starting value.
        inference.IsCompactNewTabMenuEnabled = !inference.IsCompactNewTabMenuEnabled;
        inference.DimensionStepChange = 24;
        inference.OutputImageFileNameFormat = "{seed}-{model_name}";
        // Removes that size from the saved dimensions by its display text.
        inference.RemoveSelectedDimensionCommand.Execute("1024 x 1024");

        var saved = Reread();
        Assert.Equal(inference.IsCompactNewTabMenuEnabled, saved.IsCompactNewTabMenuEnabled);
        Assert.Equal(24, saved.InferenceDimensionStepChange);
        Assert.Equal("{seed}-{model_name}", saved.InferenceOutputImageFileNameFormat);
        Assert.DoesNotContain("1024 x 1024", saved.SavedInferenceDimensions);
        // The hint fills the format with sample values, {seed} as 1234567890 and {model_name} as
        // sd_xl_base_1.0, and adds .png.
        Assert.Equal("Example: 1234567890-sd_xl_base_1.0.png", inference.OutputImageFileNameFormatHint);

        settingsPage.CurrentPage = Get<NotificationSettingsViewModel>();
        Assert.IsType<NotificationSettingsPage>(frame.Content);
        // The shell's Back goes back within the settings, and selects the page gone back to.
        Assert.True(((SettingsPage)window.Content).GoBack());
        Assert.IsType<InferenceSettingsPage>(frame.Content);
        // The same instance, so the inference view model's state survives going away and back.
        Assert.Same(inference, settingsPage.CurrentPage);
        window.Close();
        window.Content = null; // the page is a singleton: free it for the main window
    }

    [AvaloniaFact]
    public void NotificationOption_IsSaved_AndDecidesWhetherTheServiceListsTheNotification()
    {
        // The row for the download-completed notification, found by its display title.
        var item = Get<NotificationSettingsViewModel>().Items.Single(i => i.Title == NotificationKey.DownloadCompleted.DisplayName);
        var notifications = Get<INotificationService>();

        item.Option = NotificationOption.None;
        // The option is saved under the key's Value in NotificationOptions.
        Assert.Equal(NotificationOption.None, Reread().NotificationOptions[NotificationKey.DownloadCompleted.Value]);
        // With None, Show adds nothing to the service's list.
        notifications.Show(NotificationKey.DownloadCompleted, "hidden.bin");
        Assert.DoesNotContain(notifications.Notifications, n => n.Message == "hidden.bin");

        // With AppList, the next notification heads the list with the key's display name as its
        // title.
        item.Option = NotificationOption.AppList;
        notifications.Show(NotificationKey.DownloadCompleted, "listed.bin");
        Assert.Equal(NotificationKey.DownloadCompleted.DisplayName, notifications.Notifications[0].Title);
        Assert.Equal("listed.bin", notifications.Notifications[0].Message);
        // Ends on AppToast; the option lives in the shared data folder, so the value left here is
        // what later tests read.
        item.Option = NotificationOption.AppToast;
    }
}
