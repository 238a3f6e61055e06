/*
 * Builds the Hugging Face browser page entirely in code: a search row, a command bar, and one
 * shared content row in which the category list, paged search results and a repository's file
 * browser take turns, each chosen by a view model flag bound to IsVisible. Controls read and write
 * the DataContext through path-string bindings, so commands, selection counts, errors and import
 * settings all live in the view model. The code-behind adds two handlers. One asks for the next
 * result page when scrolling nears the bottom. The other fills the custom import folder from the
 * system folder picker. The import-to-folder button is registered in a NameScope that is attached
 * to the page and completed only after the whole tree has been built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Helpers;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.HuggingFace;
using CommandBar = FluentAvalonia.UI.Controls.CommandBar;
using CommandBarButton = FluentAvalonia.UI.Controls.CommandBarButton;
using CommandBarDefaultLabelPosition = FluentAvalonia.UI.Controls.CommandBarDefaultLabelPosition;
using CommandBarSeparator = FluentAvalonia.UI.Controls.CommandBarSeparator;
using ProgressRing = StabilityMatrix.Avalonia.Controls.ProgressRing;

namespace StabilityMatrix.Avalonia.Views;

public partial class HuggingFacePage : UserControlBase
{
    public HuggingFacePage()
    {
        InitializeLayout();
    }

    /// <summary>
    /// Creates the whole control tree. Every Binding here names a DataContext property by string,
    /// and those paths are resolved only at runtime, so renaming a view model property breaks its
    /// binding when the page runs instead of failing to compile.
    /// </summary>
    private void InitializeLayout()
    {
        // Names registered here become resolvable only once this scope is attached to the page and
        // completed at the end of the method, so every registration must happen before that point.
        var nameScope = new NameScope();

        Focusable = true;
        AddResources();

        // Row 3 is the star-sized row. Categories, search results, repository files, the loading
        // ring and the selection info bar are all placed in it and overlap, so their visibility
        // bindings decide what is actually seen.
        var rootGrid = new Grid
        {
            Margin = new Thickness(8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
        };
        Content = rootGrid;

        // Search bar and sort selection
        var searchGrid = new Grid
        {
            Margin = new Thickness(0, 0, 0, 4),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        Grid.SetRow(searchGrid, 0);
        rootGrid.Children.Add(searchGrid);

        // This button sits inside the search box's right-hand inner content. It clears the query
        // through the view model command rather than editing the TextBox directly.
        var clearSearchButton = new Button
        {
            Margin = new Thickness(0, 0, 4, 0),
            Padding = new Thickness(4),
            VerticalAlignment = VerticalAlignment.Center,
            BorderThickness = new Thickness(0),
            Content = new SymbolIcon { Symbol = Symbol.Cancel },
        };
        clearSearchButton.Classes.Add("transparent");
        clearSearchButton.Bind(Button.CommandProperty, new Binding("ClearSearchCommand"));
        // The double negation turns SearchQuery into a boolean, so the clear button appears only
        // while the query holds text.
        clearSearchButton.Bind(Visual.IsVisibleProperty, new Binding("!!SearchQuery"));

        var searchBox = new TextBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Watermark = Languages.Resources.Label_HuggingFaceSearchWatermark,
            InnerLeftContent = new Icon
            {
                Margin = new Thickness(8, 0, 0, 0),
                Value = "fa-solid fa-magnifying-glass",
            },
            InnerRightContent = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Children = { clearSearchButton },
            },
        };
        Grid.SetColumn(searchBox, 0);
        // TextBox.Text binds two-way by default, so each edit is pushed straight into SearchQuery.
        searchBox.Bind(TextBox.TextProperty, new Binding("SearchQuery"));
        searchGrid.Children.Add(searchBox);

        var sortComboBox = new ComboBox
        {
            MinWidth = 160,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            ItemTemplate = new FuncDataTemplate<HuggingFaceSearchSort>((_, _) => TemplateFactories.BuildEnumDescriptionText(this)),
        };
        Grid.SetColumn(sortComboBox, 1);
        // Sorting only affects search results, so the sort picker is hidden whenever the page is
        // not in search mode.
        sortComboBox.Bind(Visual.IsVisibleProperty, new Binding("IsSearchMode"));
        sortComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("SortOptions"));
        sortComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedSortOption"));
        ToolTip.SetTip(sortComboBox, Languages.Resources.Label_SortResults);
        searchGrid.Children.Add(sortComboBox);

        // Command bar
        var commandBar = new CommandBar
        {
            Margin = new Thickness(0, -1, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            DefaultLabelPosition = CommandBarDefaultLabelPosition.Right,
        };
        Grid.SetRow(commandBar, 1);
        rootGrid.Children.Add(commandBar);

        var importCommandButton = new CommandBarButton
        {
            IconSource = new SymbolIconSource { Symbol = Symbol.Download },
            Label = Languages.Resources.Action_Import,
        };
        importCommandButton.Bind(Button.CommandProperty, new Binding("ImportCommand"));
        // A dynamic resource follows theme changes, so the Import label keeps the current accent
        // colour.
        importCommandButton.Bind(
            TemplatedControl.ForegroundProperty,
            new DynamicResourceExtension("AccentButtonBackground")
        );
        // A SelectedCount of zero becomes false, so Import is disabled while nothing is selected.
        // Clear selection and the separator after it use the same binding.
        importCommandButton.Bind(InputElement.IsEnabledProperty, new Binding("!!SelectedCount"));
        commandBar.PrimaryCommands.Add(importCommandButton);

        commandBar.PrimaryCommands.Add(new CommandBarSeparator());

        var refreshCommandButton = new CommandBarButton
        {
            IconSource = new SymbolIconSource { Symbol = Symbol.Refresh },
            Label = Languages.Resources.Action_Refresh,
        };
        refreshCommandButton.Bind(Button.CommandProperty, new Binding("Refresh"));
        commandBar.PrimaryCommands.Add(refreshCommandButton);

        var selectAllCommandButton = new CommandBarButton
        {
            IconSource = new SymbolIconSource { Symbol = Symbol.SelectAll },
            Label = Languages.Resources.Action_SelectAll,
        };
        selectAllCommandButton.Bind(Button.CommandProperty, new Binding("SelectAll"));
        commandBar.PrimaryCommands.Add(selectAllCommandButton);

        var clearSelectionCommandButton = new CommandBarButton
        {
            IconSource = new SymbolIconSource { Symbol = Symbol.ClearSelection },
            Label = Languages.Resources.Action_ClearSelection,
        };
        clearSelectionCommandButton.Bind(Button.CommandProperty, new Binding("ClearSelection"));
        clearSelectionCommandButton.Bind(InputElement.IsEnabledProperty, new Binding("!!SelectedCount"));
        commandBar.PrimaryCommands.Add(clearSelectionCommandButton);

        var selectionSeparator = new CommandBarSeparator();
        selectionSeparator.Bind(Visual.IsVisibleProperty, new Binding("!!SelectedCount"));
        commandBar.PrimaryCommands.Add(selectionSeparator);

        // Categories
        var categoriesRepeater = new ItemsRepeater
        {
            Layout = new StackLayout { Orientation = Orientation.Vertical },
            ItemTemplate = CreateCategoryTemplate(),
        };
        // Categories are listed vertically with no virtualizing scroll of their own. The
        // ScrollViewer wrapped around the repeater supplies the scrolling.
        categoriesRepeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("Categories"));

        var categoriesScrollViewer = new ScrollViewer { Content = categoriesRepeater };
        Grid.SetRow(categoriesScrollViewer, 3);
        // IsCategoriesVisible, IsSearchMode and IsBrowsingRepo each gate one of the overlapping
        // row-3 panels.
        categoriesScrollViewer.Bind(Visual.IsVisibleProperty, new Binding("IsCategoriesVisible"));
        rootGrid.Children.Add(categoriesScrollViewer);

        // Search results
        var searchErrorText = new TextBlock
        {
            Margin = new Thickness(4, 8, 4, 8),
            TextWrapping = TextWrapping.Wrap,
        };
        searchErrorText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("SystemFillColorCriticalBrush")
        );
        searchErrorText.Bind(Visual.IsVisibleProperty, new Binding("!!ErrorMessage"));
        searchErrorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));

        // MinItemHeight 158 is the same figure the scroll handler uses as its load-more margin.
        // The next page is therefore requested about one card's height before the end.
        var searchResultsRepeater = new ItemsRepeater
        {
            Margin = new Thickness(0, 0, 14, 0),
            Layout = new UniformGridLayout
            {
                ItemsJustification = UniformGridLayoutItemsJustification.Center,
                MinColumnSpacing = 14,
                MinItemHeight = 158,
                MinItemWidth = 248,
                MinRowSpacing = 14,
                Orientation = Orientation.Horizontal,
            },
            ItemTemplate = new FuncDataTemplate<HuggingFaceSearchResultViewModel>(
                (_, _) => BuildSearchResultTemplate()
            ),
        };
        searchResultsRepeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("SearchResults"));

        var loadingMoreRing = new ProgressRing
        {
            Width = 28,
            Height = 28,
            Margin = new Thickness(0, 12, 0, 12),
            HorizontalAlignment = HorizontalAlignment.Center,
            IsIndeterminate = true,
        };
        loadingMoreRing.Bind(Visual.IsVisibleProperty, new Binding("IsLoadingMore"));

        var endOfResultsText = new TextBlock
        {
            Margin = new Thickness(0, 8, 0, 12),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 12,
            Opacity = 0.5,
            Text = Languages.Resources.Label_EndOfResults,
        };
        endOfResultsText.Bind(Visual.IsVisibleProperty, new Binding("HasReachedEnd"));

        // The error text, the cards, the loading ring and the end-of-results note share one
        // scrolling stack. Because of that, the scroll extent includes the footer items and the
        // handler's end-of-content test measures all of them.
        var searchResultsScrollViewer = new ScrollViewer
        {
            Content = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Children = { searchErrorText, searchResultsRepeater, loadingMoreRing, endOfResultsText },
            },
        };
        Grid.SetRow(searchResultsScrollViewer, 3);
        searchResultsScrollViewer.Bind(Visual.IsVisibleProperty, new Binding("IsSearchMode"));
        // The page hooks ScrollChanged directly, because paging is driven by scroll position
        // rather than by a binding.
        searchResultsScrollViewer.ScrollChanged += SearchResults_OnScrollChanged;
        rootGrid.Children.Add(searchResultsScrollViewer);

        // Repository files
        var repoGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
        Grid.SetRow(repoGrid, 3);
        repoGrid.Bind(Visual.IsVisibleProperty, new Binding("IsBrowsingRepo"));
        rootGrid.Children.Add(repoGrid);

        var repoHeaderGrid = new Grid
        {
            Margin = new Thickness(2, 0, 2, 8),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        Grid.SetRow(repoHeaderGrid, 0);
        repoGrid.Children.Add(repoHeaderGrid);

        var repoIdText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold,
        };
        repoIdText.Bind(TextBlock.TextProperty, new Binding("CurrentRepoId"));

        var openRepoButton = new Button
        {
            Padding = new Thickness(4),
            VerticalAlignment = VerticalAlignment.Center,
            Command = IOCommands.OpenUrlCommand,
            Content = new SymbolIcon { Symbol = Symbol.Open },
        };
        openRepoButton.Classes.Add("transparent");
        // StringFormat turns the repo id into the Hugging Face page address. An id of the form
        // owner/name is appended after the host part, and the result is passed as the parameter of
        // the shared open-URL command.
        openRepoButton.Bind(
            Button.CommandParameterProperty,
            new Binding("CurrentRepoId") { StringFormat = "https://huggingface.co/{0}" }
        );
        ToolTip.SetTip(openRepoButton, Languages.Resources.Action_OpenOnHuggingFace);

        var repoTitlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                new Icon { VerticalAlignment = VerticalAlignment.Center, Value = "fa-solid fa-folder-tree" },
                repoIdText,
                openRepoButton,
            },
        };
        Grid.SetColumn(repoTitlePanel, 0);
        repoHeaderGrid.Children.Add(repoTitlePanel);

        var hideInstalledCheckBox = new CheckBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = Languages.Resources.Label_HideInstalled,
        };
        // IsChecked binds two-way by default for toggle buttons, so checking the box sets
        // HideInstalled directly.
        hideInstalledCheckBox.Bind(ToggleButton.IsCheckedProperty, new Binding("HideInstalled"));

        // Off shows a list icon and on shows a tree icon, matching IsTreeView. MinWidth 0 lets the
        // switch shrink to its content.
        var treeViewToggle = new ToggleSwitch
        {
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
            OffContent = new Icon { VerticalAlignment = VerticalAlignment.Center, Value = "fa-solid fa-list" },
            OnContent = new Icon { VerticalAlignment = VerticalAlignment.Center, Value = "fa-solid fa-folder-tree" },
        };
        treeViewToggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsTreeView"));
        ToolTip.SetTip(treeViewToggle, Languages.Resources.Label_ToggleFlatOrTree);
        // Overrides that theme resource for this toggle only, setting the margin to zero.
        treeViewToggle.Resources.Add("ToggleSwitchTopHeaderMargin", new Thickness(0));

        var repoOptionsPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Children = { hideInstalledCheckBox, treeViewToggle },
        };
        Grid.SetColumn(repoOptionsPanel, 1);
        repoHeaderGrid.Children.Add(repoOptionsPanel);

        var fileFilterBox = new TextBox
        {
            Margin = new Thickness(0, 0, 0, 8),
            VerticalAlignment = VerticalAlignment.Center,
            Watermark = Languages.Resources.Label_FilterFilesByName,
            InnerLeftContent = new Icon
            {
                Margin = new Thickness(8, 0, 0, 0),
                Opacity = 0.6,
                Value = "fa-solid fa-filter",
            },
        };
        Grid.SetRow(fileFilterBox, 1);
        // The filter text goes to FileFilterText. The flat list shows FilteredFiles, so this
        // filter is applied in the view model.
        fileFilterBox.Bind(TextBox.TextProperty, new Binding("FileFilterText"));
        repoGrid.Children.Add(fileFilterBox);

        var repoErrorText = new TextBlock
        {
            Margin = new Thickness(4, 8, 4, 8),
            TextWrapping = TextWrapping.Wrap,
        };
        Grid.SetRow(repoErrorText, 2);
        repoErrorText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("SystemFillColorCriticalBrush")
        );
        // This is the same ErrorMessage the search results show. Only one of the two containers is
        // visible at a time, so the message appears once.
        repoErrorText.Bind(Visual.IsVisibleProperty, new Binding("!!ErrorMessage"));
        repoErrorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        repoGrid.Children.Add(repoErrorText);

        var filesRepeater = new ItemsRepeater
        {
            Margin = new Thickness(0, 0, 14, 0),
            Layout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 2 },
            ItemTemplate = new FuncDataTemplate<HuggingFaceFileViewModel>((_, _) => BuildFileTemplate()),
        };
        // A vertical stack with 2 pixels between rows. Each file is drawn by BuildFileTemplate.
        filesRepeater.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("FilteredFiles"));

        var filesScrollViewer = new ScrollViewer { Content = filesRepeater };
        Grid.SetRow(filesScrollViewer, 3);
        // The flat list and the tree occupy the same row with opposite IsTreeView bindings, so the
        // toggle swaps one for the other.
        filesScrollViewer.Bind(Visual.IsVisibleProperty, new Binding("!IsTreeView"));
        repoGrid.Children.Add(filesScrollViewer);

        var filesTreeView = new TreeView
        {
            Margin = new Thickness(0, 0, 8, 0),
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)TemplateFactories.BuildItemsPanel()),
            ItemTemplate = new FuncTreeDataTemplate<HuggingFaceTreeNodeViewModel>(
                (_, _) => BuildFileNodeItem(),
                node => node.Children
            ),
        };
        Grid.SetRow(filesTreeView, 3);
        filesTreeView.Bind(Visual.IsVisibleProperty, new Binding("IsTreeView"));
        filesTreeView.Bind(ItemsControl.ItemsSourceProperty, new Binding("TreeNodes"));

        var treeItemStyle = new Style(x => x.OfType<TreeViewItem>());
        treeItemStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        // Expansion is bound two-way to each node's IsExpanded, so opening or closing a folder is
        // stored on the node view model rather than only on the generated TreeViewItem.
        treeItemStyle.Setters.Add(
            new Setter(TreeViewItem.IsExpandedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay })
        );
        filesTreeView.Styles.Add(treeItemStyle);

        // These selectors reach into the TreeViewItem template by part name. They hide the
        // selection indicator of a selected item, so a TreeView selection does not look like an
        // import selection.
        var selectionIndicatorStyle = new Style(x =>
            x.OfType<TreeViewItem>().Class(":selected").Template().OfType<Rectangle>().Name("SelectionIndicator")
        );
        selectionIndicatorStyle.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
        filesTreeView.Styles.Add(selectionIndicatorStyle);

        var selectedLayoutRootStyle = new Style(x =>
            x.OfType<TreeViewItem>().Class(":selected").Template().OfType<Border>().Name("PART_LayoutRoot")
        );
        // Alpha 0x00 makes the selected item's background and border fully transparent. The white
        // colour channels therefore have no visible effect.
        selectedLayoutRootStyle.Setters.Add(
            new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
        );
        selectedLayoutRootStyle.Setters.Add(
            new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
        );
        filesTreeView.Styles.Add(selectedLayoutRootStyle);

        // This style restores the theme's pointer-over brushes for selected items. It is added
        // after the transparent style because among matching styles the later one wins. Swapping
        // the order would leave hovered selected items without hover feedback.
        var selectedPointerOverStyle = new Style(x =>
            x.OfType<TreeViewItem>()
                .Class(":selected")
                .Template()
                .OfType<Border>()
                .Name("PART_LayoutRoot")
                .Class(":pointerover")
        );
        selectedPointerOverStyle.Setters.Add(
            new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TreeViewItemBackgroundPointerOver"))
        );
        selectedPointerOverStyle.Setters.Add(
            new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TreeViewItemBorderBrushPointerOver"))
        );
        filesTreeView.Styles.Add(selectedPointerOverStyle);

        repoGrid.Children.Add(filesTreeView);

        // Loading indicator
        var loadingRing = new ProgressRing
        {
            Width = 96,
            Height = 96,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsIndeterminate = true,
        };
        Grid.SetRow(loadingRing, 3);
        loadingRing.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));
        rootGrid.Children.Add(loadingRing);

        // Selection info bar
        var selectionInfoBar = new InfoBar
        {
            Margin = new Thickness(0, 0, 8, 8),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalContentAlignment = HorizontalAlignment.Right,
            Background = new ImmutableSolidColorBrush(0xAA000000u),
            CornerRadius = new CornerRadius(8),
            IsIconVisible = false,
        };
        selectionInfoBar.Bind(InfoBar.TitleProperty, new Binding("SelectionSummary"));
        Grid.SetRow(selectionInfoBar, 3);
        // Closing the bar clears the selection, which drops SelectedCount to zero and so also
        // keeps IsOpen false.
        selectionInfoBar.Bind(InfoBar.CloseButtonCommandProperty, new Binding("ClearSelection"));
        // The bar opens whenever anything is selected and closes when the count returns to zero.
        selectionInfoBar.Bind(InfoBar.IsOpenProperty, new Binding("!!SelectedCount"));
        rootGrid.Children.Add(selectionInfoBar);

        var destinationComboBox = new ComboBox
        {
            MinWidth = 150,
            VerticalAlignment = VerticalAlignment.Center,
            PlaceholderText = Languages.Resources.Label_SetDestination,
            ItemTemplate = new FuncDataTemplate<BulkDestinationOption>((_, _) => BuildDestinationOptionTemplate()),
        };
        // The destination picker only appears while a repository is open. Its options and the
        // chosen option both come from the view model.
        destinationComboBox.Bind(Visual.IsVisibleProperty, new Binding("IsBrowsingRepo"));
        destinationComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("DestinationOptions"));
        destinationComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedDestination"));
        ToolTip.SetTip(destinationComboBox, Languages.Resources.Label_SetDestinationTooltip);

        // Import to folder flyout
        var autoDetectedIcon = new Icon
        {
            VerticalAlignment = VerticalAlignment.Center,
            Value = "fa-solid fa-circle-info",
        };
        autoDetectedIcon.Bind(
            TemplatedControl.ForegroundProperty,
            new DynamicResourceExtension("SystemFillColorSuccessBrush")
        );

        var autoDetectedText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 12 };
        autoDetectedText.Bind(TextBlock.TextProperty, new Binding("AutoDetectedFolderText"));

        var autoDetectedPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { autoDetectedIcon, autoDetectedText },
        };
        autoDetectedPanel.Bind(Visual.IsVisibleProperty, new Binding("IsFolderAutoDetected"));

        var folderTypeComboBox = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<SharedFolderType>((_, _) => TemplateFactories.BuildEnumDescriptionText(this)),
        };
        // The folder type list is drawn with the same enum-description helper as the sort picker.
        folderTypeComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("FolderTypes"));
        folderTypeComboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedFolderType"));

        var subfolderBox = new TextBox { Watermark = Languages.Resources.Label_RepoNameWatermark };
        subfolderBox.Bind(TextBox.TextProperty, new Binding("Subfolder"));

        var folderSelectionPanel = new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new TextBlock
                {
                    FontSize = 12,
                    Opacity = 0.7,
                    Text = Languages.Resources.Label_Folder,
                },
                folderTypeComboBox,
                new TextBlock
                {
                    FontSize = 12,
                    Opacity = 0.7,
                    Text = Languages.Resources.Label_Subfolder,
                },
                subfolderBox,
            },
        };
        // The folder selection panel and the custom folder panel have opposite HasCustomFolder
        // bindings, so exactly one of them shows in the flyout.
        folderSelectionPanel.Bind(Visual.IsVisibleProperty, new Binding("!HasCustomFolder"));

        // Long paths are cut with an ellipsis. The tooltip on the next binding shows the full
        // path.
        var customFolderText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        customFolderText.Bind(TextBlock.TextProperty, new Binding("CustomFolderPath"));
        customFolderText.Bind(ToolTip.TipProperty, new Binding("CustomFolderPath"));

        var clearCustomFolderButton = new Button
        {
            Padding = new Thickness(4),
            Content = new SymbolIcon { Symbol = Symbol.Cancel },
        };
        // The clear button takes the Auto column of the inner grid. The path text takes the
        // remaining star width and trims within it.
        Grid.SetColumn(clearCustomFolderButton, 1);
        clearCustomFolderButton.Classes.Add("transparent");
        clearCustomFolderButton.Bind(Button.CommandProperty, new Binding("ClearCustomFolderCommand"));
        ToolTip.SetTip(clearCustomFolderButton, Languages.Resources.Action_ClearCustomFolder);

        var customFolderPanel = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock
                {
                    FontSize = 12,
                    Opacity = 0.7,
                    Text = Languages.Resources.Label_CustomFolder,
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { customFolderText, clearCustomFolderButton },
                },
            },
        };
        customFolderPanel.Bind(Visual.IsVisibleProperty, new Binding("HasCustomFolder"));

        var browseFolderButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = Languages.Resources.Action_Browse,
        };
        // Browsing uses a click handler instead of a command, because opening the folder picker
        // needs this control's TopLevel.
        browseFolderButton.Click += BrowseFolder_OnClick;

        var confirmImportToFolderButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = Languages.Resources.Action_ImportToFolder,
        };
        confirmImportToFolderButton.Classes.Add("accent");
        // The confirm button runs ImportToFolderCommand. It is separate from the plain Import
        // command, which uses the selected destination.
        confirmImportToFolderButton.Bind(Button.CommandProperty, new Binding("ImportToFolderCommand"));

        // The flyout opens upward because the button sits in the info bar at the bottom of the
        // page.
        var importToFolderButton = new Button
        {
            Name = "ImportToFolderButton",
            VerticalAlignment = VerticalAlignment.Center,
            Flyout = new Flyout
            {
                Placement = PlacementMode.Top,
                Content = new StackPanel
                {
                    Width = 320,
                    Spacing = 8,
                    Children =
                    {
                        new TextBlock
                        {
                            Opacity = 0.8,
                            Text = Languages.Resources.Label_ImportToFolderDescription,
                            TextWrapping = TextWrapping.Wrap,
                        },
                        autoDetectedPanel,
                        folderSelectionPanel,
                        customFolderPanel,
                        browseFolderButton,
                        confirmImportToFolderButton,
                    },
                },
            },
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new Icon { VerticalAlignment = VerticalAlignment.Center, Value = "fa-solid fa-folder-plus" },
                    new TextBlock { Text = Languages.Resources.Action_ImportToFolder },
                    new SymbolIcon { FontSize = 12, Symbol = Symbol.ChevronDown },
                },
            },
        };
        // This registration is the only entry in the page's name scope and becomes usable once the
        // scope is completed below.
        nameScope.Register("ImportToFolderButton", importToFolderButton);
        importToFolderButton.Bind(Visual.IsVisibleProperty, new Binding("IsBrowsingRepo"));

        var importButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = Languages.Resources.Action_Import,
        };
        importButton.Classes.Add("accent");
        // The button shares ImportCommand with the Import button in the command bar.
        importButton.Bind(Button.CommandProperty, new Binding("ImportCommand"));

        // The panel is right-aligned, with the destination picker, import-to-folder and import in
        // that order.
        var importActionsPanel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { destinationComboBox, importToFolderButton, importButton },
        };

        // Import warning
        var warningIcon = new Icon
        {
            VerticalAlignment = VerticalAlignment.Center,
            Value = "fa-solid fa-triangle-exclamation",
        };
        warningIcon.Bind(
            TemplatedControl.ForegroundProperty,
            new DynamicResourceExtension("SystemFillColorCautionBrush")
        );

        var warningText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        };
        warningText.Bind(
            TextBlock.ForegroundProperty,
            new DynamicResourceExtension("SystemFillColorCautionBrush")
        );
        warningText.Bind(TextBlock.TextProperty, new Binding("ImportWarning"));

        var warningPanel = new StackPanel
        {
            MaxWidth = 320,
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Children = { warningIcon, warningText },
        };
        // The warning row is shown only while ImportWarning has text, and it is capped at 320
        // pixels wide so long warnings wrap instead of widening the bar.
        warningPanel.Bind(Visual.IsVisibleProperty, new Binding("!!ImportWarning"));

        // The actions and the warning are attached last, after all their parts exist, and take the
        // place of the info bar's single action button.
        selectionInfoBar.ActionButton = new StackPanel
        {
            Orientation = Orientation.Vertical,
            Spacing = 6,
            Children = { importActionsPanel, warningPanel },
        };

        // The scope is attached and completed only after the tree is built. Completing it earlier
        // would block the registration above.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Destination options are shown by their Label property alone.
    /// </summary>
    private static Control BuildDestinationOptionTemplate()
    {
        var labelText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        labelText.Bind(TextBlock.TextProperty, new Binding("Label"));
        return labelText;
    }

    /// <summary>
    /// Asks the view model for the next page once the end of the results is less than a card's
    /// height away.
    /// </summary>
    private void SearchResults_OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // Near the end means the viewport bottom is at or past the extent minus one card height of
        // 158. For example, with extent 2000, viewport 600 and offset 1250, 1850 >= 1842 triggers
        // a load, while offset 1200 gives 1800 < 1842 and does not. The event also fires when the
        // extent or viewport changes, so loaded content that is still too short can trigger
        // another request.
        if (
            sender is ScrollViewer scrollViewer
            && DataContext is HuggingFacePageViewModel viewModel
            && scrollViewer.Offset.Y + scrollViewer.Viewport.Height >= scrollViewer.Extent.Height - 158
        )
        {
            // Every qualifying scroll event executes the command again with no parameter.
            viewModel.LoadNextPageCommand.Execute(null);
        }
    }

    /// <summary>
    /// Lets the user pick the custom folder of "Import to folder" with the system's folder picker.
    /// </summary>
    private async void BrowseFolder_OnClick(object? sender, RoutedEventArgs e)
    {
        // The handler needs both the page view model and a TopLevel, because the storage provider
        // comes from the window hosting this page. Without either, the click does nothing.
        if (DataContext is not HuggingFacePageViewModel viewModel || TopLevel.GetTopLevel(this) is not { } topLevel)
            return;

        // The picker returns a list, and a cancelled dialog returns an empty one.
        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { Title = Languages.Resources.Label_CustomFolder }
        );
        // Only the first folder is used. Items without a local file-system path give no path and
        // leave CustomFolderPath unchanged.
        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } path)
            viewModel.CustomFolderPath = path;
    }
}
