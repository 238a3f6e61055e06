/*
 * Builds the package extension browser entirely in code as three tabs: available extensions,
 * installed extensions and extension packs. Every control binds by string path to the inherited
 * DataContext, which is expected to be a PackageExtensionBrowserViewModel. InitializeComponent
 * first registers deferred resources (converters, commands, item templates) and only then builds
 * the tabs, because the item views and the pack delete menu look those keys up with FindResource
 * while they are being built. Switching tabs moves focus to the new tab's search box. WaitForReady
 * lets callers await the view model's first load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using SpacedGridControl.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Core.Attributes;
using Lang = StabilityMatrix.Avalonia.Languages.Resources;
using CommandBar = FluentAvalonia.UI.Controls.CommandBar;
using CommandBarButton = FluentAvalonia.UI.Controls.CommandBarButton;
using CommandBarDefaultLabelPosition = FluentAvalonia.UI.Controls.CommandBarDefaultLabelPosition;
using CommandBarSeparator = FluentAvalonia.UI.Controls.CommandBarSeparator;
using MenuFlyout = Avalonia.Controls.MenuFlyout;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageExtensionBrowserView : UserControlBase
{
    /// <summary>
    /// Null while the DataContext is unset or holds some other type.
    /// </summary>
    private PackageExtensionBrowserViewModel? ViewModel => DataContext as PackageExtensionBrowserViewModel;

    /// <summary>
    /// Resources are registered with AddDeferred, so each factory runs only when its key is first
    /// looked up. These registrations must come before the tabs are created, since CreateItemsView
    /// and the pack delete menu resolve their templates and command by key during construction.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = (ResourceDictionary)Resources;
        resources.AddDeferred("FileUriConverter", _ => CreateFileUriConverter());
        resources.AddDeferred("AddInstalledExtensionsToPackCommand", _ => CreateAddCommand("AddInstalledExtensionsToPackCommand"));
        resources.AddDeferred("AddExtensionsToPackCommand", _ => CreateAddCommand("AddExtensionsToPackCommand"));
        resources.AddDeferred("DeleteExtensionPackCommand", _ => CreateDeleteCommand("DeleteExtensionPackCommand"));
        resources.AddDeferred("SetExtensionVersionCommand", _ => CreateUICommand("SetExtensionVersionCommand", "Switch", "Change Version"));
        resources.AddDeferred("PackageExtensionTemplate", _ => CreateExtensionItemTemplate(BuildAvailableExtensionCard));
        resources.AddDeferred("InstalledPackageExtensionTemplate", _ => new FuncDataTemplate<object>((_, _) => BuildInstalledExtensionCard()));
        resources.AddDeferred("ExtensionPackTemplate", _ => new FuncDataTemplate<object>((_, _) => BuildPackExtensionCard()));

        Styles.Add(
            new Style(x =>
                x.OfType<ListBox>()
                    .Template()
                    .OfType<ScrollViewer>()
                    .Name("PART_ScrollViewer")
                    .Template()
                    .OfType<ScrollContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters = { new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)) }
            }
        );

        var tabControl = new TabControl { TabStripPlacement = global::Avalonia.Controls.Dock.Top };
        tabControl.SelectionChanged += TabControl_OnSelectionChanged;
        tabControl.Items.Add(CreateAvailableExtensionsTab());
        tabControl.Items.Add(CreateInstalledExtensionsTab());
        tabControl.Items.Add(CreateExtensionPacksTab());

        Content = tabControl;
    }

    /// <summary>
    /// Lays out a three-row grid: search header, the list area and a selection info bar. The "no
    /// extensions" text, the item list and the loading panel all share row 1, and their visibility
    /// bindings decide which one shows.
    /// </summary>
    private TabItem CreateAvailableExtensionsTab()
    {
        var searchBox = CreateSearchBox();
        // Binds through the nested path on the view model, so this search box keeps the view model
        // as its DataContext. The installed tab instead rebinds the DataContext.
        searchBox.Bind(
            TextBox.TextProperty,
            new Binding("AvailableItemsSearchCollection.SearchText") { Mode = BindingMode.TwoWay }
        );

        // The search box stays in column 0 by default. The three toolbar buttons take columns 1 to
        // 3 through CreateToolbarButton.
        var headerGrid = new SpacedGrid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            ColumnSpacing = 8
        };
        headerGrid.Children.Add(searchBox);
        headerGrid.Children.Add(CreateToolbarButton(1, "RefreshCommand", Symbol.Refresh));
        headerGrid.Children.Add(CreateToolbarButton(2, "AddRepositoryCommand", Symbol.Add));
        headerGrid.Children.Add(CreateToolbarButton(3, "OpenSettingsCommand", Symbol.Settings));

        var noExtensionsText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = Lang.Label_NoExtensionsFound
        };
        Grid.SetRow(noExtensionsText, 1);
        // Visibility comes from a view model flag, not from the item count, so it is independent
        // of the loading state.
        noExtensionsText.Bind(Visual.IsVisibleProperty, new Binding("ShowNoExtensionsFoundMessage"));

        var itemsView = CreateItemsView("IsLoading", "AvailableItemsSearchCollection", "PackageExtensionTemplate");
        Grid.SetRow(itemsView, 1);

        var loadingPanel = CreateLoadingPanel("IsLoading");
        Grid.SetRow(loadingPanel, 1);

        // Becomes the info bar's action area, so these buttons appear only while at least one
        // available item is selected.
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        actions.Children.Add(
            CreateActionButton("accent", "InstallSelectedExtensionsCommand", Lang.Action_Install)
        );
        actions.Children.Add(
            CreateSaveAsPackButton(
                "CreateExtensionPackFromAvailableCommand",
                AddExtensionsToPackMenuItemTemplate
            )
        );

        var grid = new SpacedGrid
        {
            Margin = new Thickness(8),
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 12
        };
        grid.Children.Add(headerGrid);
        grid.Children.Add(noExtensionsText);
        grid.Children.Add(itemsView);
        grid.Children.Add(loadingPanel);
        // CreateSelectionInfoBar places the bar in row 2 and opens it only when
        // AvailableItemsSelection.Count is non-zero.
        grid.Children.Add(CreateSelectionInfoBar("AvailableItemsSelection.Count", actions));

        return new TabItem
        {
            Margin = new Thickness(8, 0, 0, 0),
            FontSize = 18,
            Header = "Available Extensions",
            Content = grid
        };
    }

    /// <summary>
    /// Same three-row layout as the available tab, but without a "no extensions" message and with
    /// update, select-all and uninstall actions.
    /// </summary>
    private TabItem CreateInstalledExtensionsTab()
    {
        var searchBox = CreateSearchBox();
        // The DataContext is rebound to the search collection first, so the plain "SearchText"
        // path below resolves against InstalledItemsSearchCollection.SearchText.
        searchBox.Bind(StyledElement.DataContextProperty, new Binding("InstalledItemsSearchCollection"));
        searchBox.Bind(TextBox.TextProperty, new Binding("SearchText") { Mode = BindingMode.TwoWay });

        var headerGrid = new SpacedGrid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        headerGrid.Children.Add(searchBox);
        headerGrid.Children.Add(CreateToolbarButton(1, "RefreshCommand", Symbol.Refresh));

        var itemsView = CreateItemsView(
            "IsLoading",
            "InstalledItemsSearchCollection",
            "InstalledPackageExtensionTemplate"
        );
        Grid.SetRow(itemsView, 1);

        var loadingPanel = CreateLoadingPanel("IsLoading");
        Grid.SetRow(loadingPanel, 1);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        actions.Children.Add(
            CreateActionButton("accent", "UpdateSelectedExtensionsCommand", Lang.Action_Update)
        );
        actions.Children.Add(
            CreateSaveAsPackButton(
                "CreateExtensionPackFromInstalledCommand",
                AddInstalledExtensionsToPackMenuItemTemplate
            )
        );
        actions.Children.Add(
            CreateActionButton("accent", "SelectAllInstalledExtensionsCommand", Lang.Action_SelectAll)
        );
        actions.Children.Add(
            CreateActionButton("danger", "UninstallSelectedExtensionsCommand", Lang.Action_Uninstall)
        );

        var grid = new SpacedGrid
        {
            Margin = new Thickness(8),
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 12
        };
        grid.Children.Add(headerGrid);
        grid.Children.Add(itemsView);
        grid.Children.Add(loadingPanel);
        grid.Children.Add(CreateSelectionInfoBar("InstalledItemsSelection.Count", actions));

        return new TabItem
        {
            Margin = new Thickness(0),
            FontSize = 18,
            Header = "Installed Extensions",
            Content = grid
        };
    }

    /// <summary>
    /// The root grid defines no rows or columns, so the empty state, the packs layout and the
    /// loading panel overlap in a single cell. The empty state shows only with zero packs, the
    /// packs layout only with one or more, and the loading panel only while IsLoadingExtensionPacks
    /// is true.
    /// </summary>
    private TabItem CreateExtensionPacksTab()
    {
        // Shown when there are no extension packs yet
        var openFolderButton = new Button
        {
            Margin = new Thickness(0, 32, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 16,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new SymbolIcon { Symbol = Symbol.OpenFolder },
                    new TextBlock { FontWeight = FontWeight.Light, Text = Lang.Label_OpenExtensionPacksFolder }
                }
            }
        };
        openFolderButton.Classes.Add("transparent");
        openFolderButton.Bind(Button.CommandProperty, new Binding("OpenExtensionPackFolderCommand"));

        var emptyState = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    Margin = new Thickness(8, 32, 8, 8),
                    FontSize = 28,
                    FontWeight = FontWeight.SemiLight,
                    Text = Lang.Label_NoExtensionPacksFound,
                    TextAlignment = TextAlignment.Center
                },
                new TextBlock
                {
                    MaxWidth = 600,
                    Margin = new Thickness(0, 16, 0, 0),
                    FontSize = 20,
                    FontWeight = FontWeight.Light,
                    Text = Lang.Label_CreateExtensionPackExplanation,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                },
                new TextBlock
                {
                    Margin = new Thickness(0, 16, 0, 0),
                    FontSize = 20,
                    FontWeight = FontWeight.SemiLight,
                    Text = Lang.Label_OrWithHyphensAround,
                    TextAlignment = TextAlignment.Center
                },
                new TextBlock
                {
                    MaxWidth = 600,
                    Margin = new Thickness(0, 16, 0, 0),
                    FontSize = 20,
                    FontWeight = FontWeight.Light,
                    Text = Lang.Label_ImportExtensionPacksExplanation,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                },
                openFolderButton
            }
        };
        // Each "!" converts the value to a boolean and negates it. With Count 0 the chain gives
        // true, false, true, so the panel is visible. With Count 3 it gives false, true, false, so
        // the panel is hidden.
        emptyState.Bind(Visual.IsVisibleProperty, new Binding("!!!ExtensionPacks.Count"));

        var loadingPanel = CreateLoadingPanel("IsLoadingExtensionPacks");
        Grid.SetRow(loadingPanel, 1);
        Grid.SetColumn(loadingPanel, 0);
        Grid.SetColumnSpan(loadingPanel, 2);

        // Pack list
        var deleteMenuItem = new MenuItem
        {
            Command = (ICommand?)this.FindResource("DeleteExtensionPackCommand"),
            Header = Lang.Action_Delete,
            Icon = new SymbolIcon { Symbol = Symbol.Delete }
        };
        // The parameter is the currently selected pack, not the item under the pointer. The
        // AlwaysSelected list box keeps a selection whenever packs exist.
        deleteMenuItem.Bind(MenuItem.CommandParameterProperty, new Binding("SelectedExtensionPack"));

        var packsContextFlyout = new MenuFlyout();
        packsContextFlyout.Items.Add(deleteMenuItem);

        // AlwaysSelected makes the list select an item whenever it has one. This keeps
        // SelectedExtensionPack set for the delete commands and for the selected-pack item list.
        var packsListBox = new ListBox
        {
            Padding = new Thickness(8),
            Background = new ImmutableSolidColorBrush(0x22000000),
            SelectionMode = SelectionMode.AlwaysSelected,
            ItemTemplate = PackNameTemplate,
            ContextFlyout = packsContextFlyout
        };
        // The pack list fills the left column across all three rows. The command bar, the pack's
        // extensions and the info bar stack in the right column.
        Grid.SetRow(packsListBox, 0);
        Grid.SetRowSpan(packsListBox, 3);
        Grid.SetColumn(packsListBox, 0);
        // Only the list and the command bar hide during loading; the packs grid itself depends
        // only on the pack count.
        packsListBox.Bind(Visual.IsVisibleProperty, new Binding("!IsLoadingExtensionPacks"));
        packsListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("ExtensionPacks"));
        packsListBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedExtensionPack"));

        // Pack commands
        var installPackButton = new CommandBarButton
        {
            IconSource = (FAIconSource)new IconSourceConverter().ConvertFrom("Download")!,
            Label = Lang.Label_InstallExtensionPack
        };
        installPackButton.Classes.Add("accent");
        installPackButton.Bind(Button.CommandProperty, new Binding("InstallExtensionPackCommand"));

        var openPackFolderButton = new CommandBarButton
        {
            Margin = new Thickness(8, 0, 0, 0),
            IconSource = (FAIconSource)new IconSourceConverter().ConvertFrom("OpenFolder")!,
            Label = OperatingSystem.IsMacOS() ? Lang.Action_OpenInFinder : Lang.Action_OpenInExplorer
        };
        openPackFolderButton.Bind(Button.CommandProperty, new Binding("OpenExtensionPackFolderCommand"));

        var deletePackButton = new CommandBarButton
        {
            IconSource = (FAIconSource)new IconSourceConverter().ConvertFrom("Delete")!,
            Label = Lang.Action_Delete
        };
        deletePackButton.Classes.Add("danger");
        deletePackButton.Bind(Button.CommandProperty, new Binding("DeleteExtensionPackCommand"));
        // Like the context menu item, this button acts on the pack currently selected in the list.
        deletePackButton.Bind(Button.CommandParameterProperty, new Binding("SelectedExtensionPack"));

        var commandBar = new CommandBar
        {
            Margin = new Thickness(6, 8, 6, 8),
            DefaultLabelPosition = CommandBarDefaultLabelPosition.Right
        };
        Grid.SetRow(commandBar, 0);
        Grid.SetColumn(commandBar, 1);
        commandBar.Bind(Visual.IsVisibleProperty, new Binding("!IsLoadingExtensionPacks"));
        commandBar.PrimaryCommands.Add(installPackButton);
        commandBar.PrimaryCommands.Add(openPackFolderButton);
        commandBar.PrimaryCommands.Add(new CommandBarSeparator { Margin = new Thickness(8, 0, 8, 0) });
        commandBar.PrimaryCommands.Add(deletePackButton);

        // Extensions of the selected pack
        var itemsView = CreateItemsView(
            "IsLoadingExtensionPacks",
            "SelectedExtensionPackSearchCollection",
            "ExtensionPackTemplate"
        );
        Grid.SetRow(itemsView, 1);
        Grid.SetRowSpan(itemsView, 2);
        Grid.SetColumn(itemsView, 1);
        // Spans rows 1 and 2 of the right column, under the command bar.
        itemsView.Margin = new Thickness(8, 0, 8, 0);

        var removeButton = CreateActionButton("danger", "RemoveExtensionsFromPackCommand", Lang.Action_Remove);

        // Bound to the selection of the extensions inside the selected pack, so Remove appears
        // only once one of them is selected.
        var infoBar = CreateSelectionInfoBar("ExtensionPackExtensionsSelection.Count", removeButton);
        Grid.SetColumn(infoBar, 1);
        infoBar.Margin = new Thickness(0, 4, 0, 4);
        // Bottom alignment pins the bar to the foot of row 2, where it overlays the lower part of
        // the item list.
        infoBar.VerticalAlignment = VerticalAlignment.Bottom;

        var packsGrid = new Grid
        {
            Margin = new Thickness(0, 8, 0, 8),
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,*")
        };
        // Two negations turn the count into "has any packs": 0 gives false, 2 gives true.
        packsGrid.Bind(Visual.IsVisibleProperty, new Binding("!!ExtensionPacks.Count"));
        packsGrid.Children.Add(packsListBox);
        packsGrid.Children.Add(commandBar);
        packsGrid.Children.Add(itemsView);
        packsGrid.Children.Add(infoBar);

        var root = new Grid();
        root.Children.Add(emptyState);
        root.Children.Add(packsGrid);
        root.Children.Add(loadingPanel);

        return new TabItem
        {
            FontSize = 18,
            Header = Lang.Label_ExtensionPacks,
            Content = root
        };
    }

    /// <summary>
    /// Has no binding of its own; each caller binds Text, and the installed tab also binds
    /// DataContext.
    /// </summary>
    private static TextBox CreateSearchBox()
    {
        var searchBox = new TextBox
        {
            Margin = new Thickness(4, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
            Watermark = Lang.Action_Search
        };
        searchBox.Classes.Add("search");
        return searchBox;
    }

    /// <summary>
    /// Places the icon button in header row 0 at the given column. Its command path resolves
    /// against whatever DataContext the header inherits.
    /// </summary>
    private static Button CreateToolbarButton(int column, string commandPath, Symbol symbol)
    {
        var button = new Button
        {
            Padding = new Thickness(16, 6, 16, 6),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Content = new SymbolIcon { FontSize = 16, Symbol = symbol }
        };
        Grid.SetRow(button, 0);
        Grid.SetColumn(button, column);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// The class name selects a button style such as "accent" or "danger". The content is typically
    /// a localized label string.
    /// </summary>
    private static Button CreateActionButton(string className, string commandPath, object content)
    {
        var button = new Button { Content = content };
        button.Classes.Add(className);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Builds a "Save as…" button with a flyout. One entry runs the given command to create a new
    /// pack from the selection; the other lists the existing packs.
    /// </summary>
    private static Button CreateSaveAsPackButton(string newPackCommandPath, IDataTemplate packTemplate)
    {
        // A submenu whose entries are the existing packs rather than a single command.
        var addToExistingPackItem = new MenuItem { Header = Lang.Label_AddToExistingPack };
        // "Add to existing pack" is hidden while no packs exist, leaving only the new-pack entry.
        // The existing packs become the submenu items, rendered with the given template (as the
        // item template: among DataTemplates it would also replace the item's own header).
        addToExistingPackItem.Bind(Visual.IsVisibleProperty, new Binding("!!ExtensionPacks.Count"));
        addToExistingPackItem.Bind(ItemsControl.ItemsSourceProperty, new Binding("ExtensionPacks"));
        addToExistingPackItem.ItemTemplate = packTemplate;

        var newPackItem = new MenuItem { Header = Lang.Label_NewExtensionPack };
        newPackItem.Bind(MenuItem.CommandProperty, new Binding(newPackCommandPath));

        // The flyout items take their DataContext from the button, so the binding paths resolve
        // against the tab's view model.
        var flyout = new MenuFlyout();
        flyout.Items.Add(addToExistingPackItem);
        flyout.Items.Add(newPackItem);

        var button = new Button { Content = Lang.Action_SaveAsEllipsis, Flyout = flyout };
        button.Classes.Add("accent");
        return button;
    }

    /// <summary>
    /// The outer panel is the layer that shows or hides. The progress bar mirrors the same flag, so
    /// it is enabled and visible only while loading.
    /// </summary>
    private static Panel CreateLoadingPanel(string isLoadingPath)
    {
        var progressBar = new ProgressBar { Margin = new Thickness(32, 16, 32, 16), IsIndeterminate = true };
        progressBar.Bind(InputElement.IsEnabledProperty, new Binding(isLoadingPath));
        progressBar.Bind(Visual.IsVisibleProperty, new Binding(isLoadingPath));

        var panel = new Panel { Children = { progressBar } };
        panel.Bind(Visual.IsVisibleProperty, new Binding(isLoadingPath));
        return panel;
    }

    /// <summary>
    /// The item template comes from the resources registered in InitializeComponent. The repeater's
    /// DataContext is rebound to the search collection so that "FilteredItems" resolves inside it.
    /// For example, "AvailableItemsSearchCollection" makes the repeater show
    /// AvailableItemsSearchCollection.FilteredItems.
    /// </summary>
    private ScrollViewer CreateItemsView(string isLoadingPath, string searchCollectionPath, string templateKey)
    {
        var repeater = new ItemsRepeater
        {
            ItemTemplate = (IDataTemplate?)this.FindResource(templateKey),
            Layout = new StackLayout { Orientation = Orientation.Vertical }
        };
        repeater.Bind(StyledElement.DataContextProperty, new Binding(searchCollectionPath));
        repeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("FilteredItems"));

        var scrollViewer = new ScrollViewer { Content = repeater };
        // A leading "!" inverts the loading flag: for "IsLoading" the path becomes "!IsLoading",
        // so the list hides while loading and the loading panel takes its place.
        scrollViewer.Bind(Visual.IsVisibleProperty, new Binding("!" + isLoadingPath));
        return scrollViewer;
    }

    /// <summary>
    /// Always placed in row 2 of the caller's grid. The close button runs the bound ClearSelection
    /// command.
    /// </summary>
    private static InfoBar CreateSelectionInfoBar(string selectionCountPath, Control actionButton)
    {
        var infoBar = new InfoBar
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            HorizontalContentAlignment = HorizontalAlignment.Right,
            IsIconVisible = false,
            ActionButton = actionButton
        };
        Grid.SetRow(infoBar, 2);
        infoBar.Bind(InfoBar.CloseButtonCommandProperty, new Binding("ClearSelection"));
        // Two negations map the count to "any selected": 0 keeps the bar closed, 1 or more opens
        // it.
        infoBar.Bind(InfoBar.IsOpenProperty, new Binding("!!" + selectionCountPath));
        // A MultiBinding with a single child supplies the StringFormat, so a count of 3 shows the
        // title "3 Selected".
        infoBar.Bind(
            InfoBar.TitleProperty,
            new MultiBinding { StringFormat = "{0} Selected", Bindings = { new Binding(selectionCountPath) } }
        );
        return infoBar;
    }

    /// <summary>
    /// Focuses the newly selected tab's search box. Selection changes of the lists inside the tabs
    /// bubble up here too and are ignored.
    /// </summary>
    private void TabControl_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection changes from list boxes inside a tab bubble up with a different Source. An
        // empty AddedItems means nothing new was selected, so there is no tab to focus.
        if (e.Source != sender || e.AddedItems.Count <= 0)
        {
            return;
        }

        // Every item added to the tab control is a TabItem, so the cast holds.
        var addedTab = e.AddedItems.Cast<TabItem>().First();

        // The tab's content is not in the visual tree yet; a tab without a TextBox yields null
        // here, and the null-conditional call then does nothing.
        var searchBox = (addedTab.Content as Control)?.GetLogicalDescendants().OfType<TextBox>().FirstOrDefault();
        // Posting defers the focus call until the current work on the UI thread has finished,
        // after the selection change itself.
        Dispatcher.UIThread.Post(() => searchBox?.Focus());
    }
}

public partial class PackageExtensionBrowserView
{
    /// <summary>
    /// With no view model yet, this returns an already completed task, so awaiting callers continue
    /// at once.
    /// </summary>
    public override Task WaitForReady() => ViewModel?.FirstLoad ?? Task.CompletedTask;
}
