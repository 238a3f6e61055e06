/*
 * Builds the progress manager page's visual tree in code as a fixed-size tab control with an
 * in-progress tab and a notifications tab. Each tab is a grid whose top row holds action buttons
 * and whose bottom row scrolls an items control bound to a collection. All bindings resolve by
 * path against the page's DataContext, so the commands, collections and CurrentPageIndex named
 * here must exist on it. Download items are drawn by one of three card builders chosen by view
 * model type, and notifications by the card from BuildNotificationCard.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Progress;
namespace StabilityMatrix.Avalonia.Views;

public partial class ProgressManagerPage : UserControlBase
{
    /// <summary>
    /// The service provider is captured by the template lambdas below. It is used each time a card
    /// is created, not only while this layout is built.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, ProgressManagerPage page)
    {
        page.Width = 550d;
        page.Height = 550d;

        var tabControl = new TabControl
        {
            Padding = new Thickness(4d, 4d, 4d, 4d)
        };
        page.Content = tabControl;
        // TwoWay makes clicking a tab write CurrentPageIndex back to the view model, and setting
        // CurrentPageIndex in code switches the visible tab.
        tabControl.Bind(
            SelectingItemsControl.SelectedIndexProperty,
            new Binding("CurrentPageIndex") { Mode = BindingMode.TwoWay }
        );

        // In progress tab
        var inProgressTab = new TabItem
        {
            Header = Languages.Resources.Label_InProgress
        };
        tabControl.Items.Add(inProgressTab);

        var inProgressGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        inProgressTab.Content = inProgressGrid;

        var clearDownloadsButton = new Button
        {
            Margin = new Thickness(0d, 0d, 8d, 4d),
            Padding = new Thickness(4d, 4d, 4d, 4d),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        inProgressGrid.Children.Add(clearDownloadsButton);
        Grid.SetRow(clearDownloadsButton, 0);
        clearDownloadsButton.Classes.Add("transparent");
        clearDownloadsButton.Bind(Button.CommandProperty, new Binding("ClearDownloads"));
        clearDownloadsButton.Content = "Clear Finished";
        // The double negation turns Count into a bool. A count of 0 gives false and hides the
        // button, and any positive count shows it.
        clearDownloadsButton.Bind(Visual.IsVisibleProperty, new Binding("!!Downloads.Count"));

        var downloadsScrollViewer = new ScrollViewer
        {
            Margin = new Thickness(0d, 4d, 0d, 0d)
        };
        inProgressGrid.Children.Add(downloadsScrollViewer);
        Grid.SetRow(downloadsScrollViewer, 1);

        var downloadsItemsControl = new ItemsControl();
        downloadsScrollViewer.Content = downloadsItemsControl;
        downloadsItemsControl.Bind(
            ItemsControl.ItemsSourceProperty,
            new Binding("Downloads") { Mode = BindingMode.OneWay }
        );
        // Avalonia uses the first template in this collection whose type matches the item. If one
        // of these view model types derives from another, the more specific one must stay ahead of
        // it.
        downloadsItemsControl.DataTemplates.Add(
            new FuncDataTemplate<PausableProgressItemViewModelBase>(
                (_, _) => (Control)ProgressCardBuilder.BuildPausableProgressCard(serviceProvider)
            )
        );
        downloadsItemsControl.DataTemplates.Add(
            new FuncDataTemplate<PackageInstallProgressItemViewModel>(
                (_, _) => (Control)ProgressCardBuilder.BuildPackageInstallCard(serviceProvider)
            )
        );
        downloadsItemsControl.DataTemplates.Add(
            new FuncDataTemplate<ProgressItemViewModel>(
                (_, _) => (Control)ProgressCardBuilder.BuildProgressCard(serviceProvider)
            )
        );

        // Notifications tab
        var notificationsTab = new TabItem
        {
            Header = Languages.Resources.Label_Notifications
        };
        tabControl.Items.Add(notificationsTab);

        var notificationsGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        notificationsTab.Content = notificationsGrid;

        var actionsPanel = new StackPanel
        {
            Margin = new Thickness(0d, 0d, 12d, 4d),
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Spacing = 2d
        };
        notificationsGrid.Children.Add(actionsPanel);
        Grid.SetRow(actionsPanel, 0);

        var markAllReadButton = new Button();
        actionsPanel.Children.Add(markAllReadButton);
        markAllReadButton.Classes.Add("transparent-full");
        markAllReadButton.Bind(Button.CommandProperty, new Binding("MarkAllNotificationsRead"));
        // Both notification actions use the same count rule as Clear Finished, so the actions
        // panel is empty while there are no notifications.
        markAllReadButton.Bind(Visual.IsVisibleProperty, new Binding("!!Notifications.Count"));
        ToolTip.SetTip(markAllReadButton, Languages.Resources.Action_MarkAllRead);
        markAllReadButton.Content = new SymbolIcon
        {
            Symbol = Symbol.ClearFormatting
        };

        var clearAllButton = new Button();
        actionsPanel.Children.Add(clearAllButton);
        clearAllButton.Classes.Add("transparent-full");
        clearAllButton.Bind(Button.CommandProperty, new Binding("ClearNotifications"));
        clearAllButton.Bind(Visual.IsVisibleProperty, new Binding("!!Notifications.Count"));
        ToolTip.SetTip(clearAllButton, Languages.Resources.Action_ClearAll);
        clearAllButton.Content = new SymbolIcon
        {
            Symbol = Symbol.Clear
        };

        var notificationsScrollViewer = new ScrollViewer
        {
            Margin = new Thickness(0d, 4d, 0d, 0d)
        };
        notificationsGrid.Children.Add(notificationsScrollViewer);
        Grid.SetRow(notificationsScrollViewer, 1);

        var notificationsItemsControl = new ItemsControl();
        notificationsScrollViewer.Content = notificationsItemsControl;
        notificationsItemsControl.Bind(
            ItemsControl.ItemsSourceProperty,
            new Binding("Notifications") { Mode = BindingMode.OneWay }
        );
        // A single ItemTemplate is used instead of DataTemplates because every notification is
        // drawn the same way. Items that are not NotificationItemViewModel do not match this
        // template.
        notificationsItemsControl.ItemTemplate = new FuncDataTemplate<NotificationItemViewModel>(
            (_, _) => BuildNotificationCard()
        );
    }
}
