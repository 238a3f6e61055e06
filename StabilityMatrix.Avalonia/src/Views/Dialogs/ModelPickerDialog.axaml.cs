/*
 * Builds the model picker dialog entirely in code, binding each control by name to properties and
 * commands on its DataContext, such as SearchText, FilteredModels, SelectedModel and
 * ConfirmModelCommand. InitializeComponent fills the resources, adds the styles and then assembles
 * a five-row grid: title, search row, filter row, results and footer. The results cell stacks
 * three things in one Grid cell: a ListBox, a card grid in an ItemsRepeater and an empty-state
 * panel. IsGridView and HasResults decide visibility, so exactly one of the three is shown for any
 * pair of their values. Small helpers build the pieces that the filter dropdowns repeat. AddStyles
 * supplies the segment, dropdown and card looks, and the order in which it adds the checked-state
 * rules decides which foreground wins.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using SpacedGridControl.Avalonia;
using Avalonia.Xaml.Interactivity;
using StabilityMatrix.Avalonia.Behaviors;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;
using StabilityMatrix.Core.Models;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using FAItemsRepeater = FluentAvalonia.UI.Controls.ItemsRepeater;
using FASymbol = FluentAvalonia.UI.Controls.Symbol;
using FASymbolIcon = FluentAvalonia.UI.Controls.SymbolIcon;
using FlowLayout = FluentAvalonia.UI.Controls.FlowLayout;
using UniformGridLayout = FluentAvalonia.UI.Controls.UniformGridLayout;
using UniformGridLayoutItemsJustification = FluentAvalonia.UI.Controls.UniformGridLayoutItemsJustification;
using UniformGridLayoutItemsStretch = FluentAvalonia.UI.Controls.UniformGridLayoutItemsStretch;
using FlowLayoutLineAlignment = FluentAvalonia.UI.Controls.FlowLayoutLineAlignment;
 
namespace StabilityMatrix.Avalonia.Views.Dialogs;
 
public partial class ModelPickerDialog : UserControlBase
{
    /// <summary>
    /// Assigned in InitializeComponent, so it holds null until that method has run.
    /// </summary>
    private TextBox SearchBox = null!;

    /// <summary>
    /// Builds the whole view in code. Converters, templates and styles are added before Content is
    /// set, and the resource keys must match the keys used by the bindings and templates that look
    /// them up. The name scope is attached and completed only after every named control is
    /// registered.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        MinWidth = 700;
        MinHeight = 180;
        FontSize = 14;

        Name = "Root";
        nameScope.Register("Root", this);

        Resources.Add("FileUriConverter", CreateFileUriConverter());
        Resources.Add("CategoryChipsConverter", CreateCategoryChipsConverter());
        Resources.Add("FileExistsConverter", CreateFileExistsConverter());
        Resources.Add("FileNotExistsConverter", CreateFileNotExistsConverter());
        Resources.Add("EnumToBooleanConverter", CreateEnumToBooleanConverter());
        Resources.Add("EnumStringConverter", CreateEnumStringConverter());
        Resources.Add(
            "ModelPickerNsfwOverlayVisibilityConverter",
            CreateNsfwOverlayVisibilityConverter()
        );
        Resources.Add("ObjectEqualsConverter", CreateObjectEqualsConverter());
        Resources.Add("ModelChipsTemplate", CreateModelChipsTemplate());

        AddStyles();

        // Search row
        var searchIcon = new SymbolIcon
        {
            Width = 16,
            Height = 16,
            Margin = new Thickness(8, 0, 4, 0),
            FontSize = 16,
            [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextFillColorSecondaryBrush"),
            Symbol = Symbol.Search,
        };

        SearchBox = new TextBox
        {
            Name = "SearchBox",
            VerticalContentAlignment = VerticalAlignment.Center,
            [!TextBox.TextProperty] = new Binding("SearchText") { Mode = BindingMode.TwoWay },
            Watermark = "Search name, base model, tags, categories...",
            InnerLeftContent = searchIcon,
        };
        nameScope.Register("SearchBox", SearchBox);

        var nsfwToggle = new ToggleButton
        {
            [Grid.ColumnProperty] = 1,
            Height = 32,
            Padding = new Thickness(10, 0, 10, 0),
            Classes = { "segment" },
            [!ToggleButton.IsCheckedProperty] = new Binding("ShowNsfw"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new SymbolIcon
                    {
                        Width = 14,
                        Height = 14,
                        FontSize = 14,
                        Symbol = Symbol.Eye,
                    },
                    new TextBlock { Text = Languages.Resources.Label_NSFW },
                },
            },
        };
        ToolTip.SetTip(nsfwToggle, Languages.Resources.Label_ShowNsfwContent);

        var listViewButton = new RadioButton
        {
            Classes = { "segment", "first" },
            GroupName = "ModelPickerView",
            [!ToggleButton.IsCheckedProperty] = new Binding("!IsGridView"),
            Content = new PathIcon
            {
                Width = 14,
                Height = 14,
                Data = Geometry.Parse(
                    "M3 4H7V8H3Z M9 5H21V7H9Z M3 10H7V14H3Z M9 11H21V13H9Z M3 16H7V20H3Z M9 17H21V19H9Z"
                ),
            },
        };
        ToolTip.SetTip(listViewButton, Languages.Resources.Label_ListView);

        var gridViewButton = new RadioButton
        {
            Classes = { "segment", "last" },
            GroupName = "ModelPickerView",
            [!ToggleButton.IsCheckedProperty] = new Binding("IsGridView"),
            Content = new PathIcon
            {
                Width = 14,
                Height = 14,
                Data = Geometry.Parse("M4 4H10V10H4Z M14 4H20V10H14Z M4 14H10V20H4Z M14 14H20V20H14Z"),
            },
        };
        ToolTip.SetTip(gridViewButton, Languages.Resources.Label_GridView);

        var searchRow = new Grid
        {
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 8,
            Children =
            {
                SearchBox,
                nsfwToggle,
                new StackPanel
                {
                    [Grid.ColumnProperty] = 2,
                    Orientation = Orientation.Horizontal,
                    Children = { listViewButton, gridViewButton },
                },
            },
        };

        // Filter row
        var folderTypePanel = new StackPanel
        {
            [!IsVisibleProperty] = new Binding("ShowFolderTypeFilter"),
            Orientation = Orientation.Horizontal,
            Children =
            {
                new RadioButton
                {
                    Classes = { "segment", "first" },
                    Content = Languages.Resources.Label_All,
                    GroupName = "ModelPickerFolderType",
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsFolderTypeAll"),
                },
                new RadioButton
                {
                    Classes = { "segment", "middle" },
                    Content = Languages.Resources.Label_Checkpoints,
                    GroupName = "ModelPickerFolderType",
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsFolderTypeCheckpoints"),
                },
                new RadioButton
                {
                    Classes = { "segment", "last" },
                    Content = Languages.Resources.Label_DiffusionModels,
                    GroupName = "ModelPickerFolderType",
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsFolderTypeDiffusionModels"),
                },
            },
        };

        var baseModelButton = new Button
        {
            Classes = { "filter-dropdown" },
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new TextBlock { [!TextBlock.TextProperty] = new Binding("BaseModelFilterLabel") },
                    CreateChevronIcon(null),
                },
            },
            Flyout = new Flyout
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Content = new StackPanel
                {
                    MaxWidth = 400,
                    Orientation = Orientation.Vertical,
                    Spacing = 8,
                    Children =
                    {
                        new Button
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Classes = { "transparent" },
                            [!Button.CommandProperty] = new Binding("ToggleAllBaseModelsCommand"),
                            Content = "Clear / Select All",
                        },
                        new FAItemsRepeater
                        {
                            [!FAItemsRepeater.ItemsSourceProperty] = new Binding("BaseModelOptions"),
                            Layout = CreateChipFlowLayout(),
                            ItemTemplate = new FuncDataTemplate<BaseModelOptionViewModel>(
                                (_, _) => BuildFilterToggleButton()
                            ),
                        },
                    },
                },
            },
        };

        var categoryButton = new Button
        {
            Classes = { "filter-dropdown" },
            [!IsVisibleProperty] = new Binding("HasCategoryOptions"),
            Content = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("Auto,6,Auto,8,Auto"),
                Children =
                {
                    new SymbolIcon
                    {
                        Width = 14,
                        Height = 14,
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 14,
                        Symbol = Symbol.Tag,
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding("CategoryFilterLabel"),
                    },
                    CreateChevronIcon(4),
                },
            },
            Flyout = new Flyout
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Content = new StackPanel
                {
                    MaxWidth = 400,
                    Orientation = Orientation.Vertical,
                    Spacing = 8,
                    Children =
                    {
                        new Button
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            Classes = { "transparent" },
                            [!Button.CommandProperty] = new Binding("ClearCategoriesCommand"),
                            Content = Languages.Resources.Action_ClearSelection,
                        },
                        new FAItemsRepeater
                        {
                            [!FAItemsRepeater.ItemsSourceProperty] = new Binding("CategoryOptions"),
                            Layout = CreateChipFlowLayout(),
                            ItemTemplate = new FuncDataTemplate<CategoryOptionViewModel>(
                                (_, _) => BuildFilterToggleButton()
                            ),
                        },
                    },
                },
            },
        };

        var sortButton = new Button
        {
            Classes = { "filter-dropdown" },
            Content = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("Auto,6,Auto,8,Auto"),
                Children =
                {
                    new SymbolIcon
                    {
                        Width = 14,
                        Height = 14,
                        VerticalAlignment = VerticalAlignment.Center,
                        FontSize = 14,
                        Symbol = Symbol.ArrowSort,
                    },
                    new TextBlock { [Grid.ColumnProperty] = 2, Text = Languages.Resources.Label_Sort },
                    CreateChevronIcon(4),
                },
            },
            Flyout = new Flyout
            {
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Content = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Children =
                    {
                        new ListBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("SortModes"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedSortMode"),
                            Template = new FuncControlTemplate<ListBox>(
                                (_, _) => BuildSortOptionsPresenter()
                            ),
                            ItemTemplate = new FuncDataTemplate<CheckpointSortMode>(
                                (_, _) => BuildSortOptionText()
                            ),
                        },
                        new Separator { Margin = new Thickness(8) },
                        new ListBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("SortDirections"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedSortDirection"),
                            Template = new FuncControlTemplate<ListBox>(
                                (_, _) => BuildSortOptionsPresenter()
                            ),
                            ItemTemplate = new FuncDataTemplate<ListSortDirection>(
                                (_, _) => BuildSortOptionText()
                            ),
                        },
                    },
                },
            },
        };

        var clearFiltersButton = new Button
        {
            Height = 32,
            Padding = new Thickness(10, 0, 10, 0),
            [!Button.CommandProperty] = new Binding("ClearFiltersCommand"),
            [!IsVisibleProperty] = new Binding("HasActiveFilters"),
            Content = new SymbolIcon
            {
                Width = 14,
                Height = 14,
                FontSize = 14,
                Symbol = Symbol.Dismiss,
            },
        };
        ToolTip.SetTip(clearFiltersButton, Languages.Resources.Label_ClearAllFilters);

        var filterRow = new WrapPanel
        {
            [Grid.RowProperty] = 2,
            ItemSpacing = 8,
            LineSpacing = 8,
            Orientation = Orientation.Horizontal,
            Children = { folderTypePanel, baseModelButton, categoryButton, sortButton, clearFiltersButton },
        };

        // Results
        var modelList = new ListBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            [!ItemsControl.ItemsSourceProperty] = new Binding("FilteredModels"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedModel"),
            SelectionMode = SelectionMode.Single,
            [!IsVisibleProperty] = new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings = { new Binding("!IsGridView"), new Binding("HasResults") },
            },
            ItemTemplate = new FuncDataTemplate<HybridModelFile>((_, _) => CreateModelListItem()),
        };
        ScrollViewer.SetHorizontalScrollBarVisibility(modelList, ScrollBarVisibility.Disabled);

        var modelGrid = new ScrollViewer
        {
            HorizontalContentAlignment = HorizontalAlignment.Center,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            [!IsVisibleProperty] = new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings = { new Binding("IsGridView"), new Binding("HasResults") },
            },
            Content = new FAItemsRepeater
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                HorizontalCacheLength = 300,
                [!FAItemsRepeater.ItemsSourceProperty] = new Binding("FilteredModels"),
                VerticalCacheLength = 500,
                Layout = new UniformGridLayout
                {
                    ItemsJustification = UniformGridLayoutItemsJustification.SpaceAround,
                    ItemsStretch = UniformGridLayoutItemsStretch.None,
                    MinColumnSpacing = 12,
                    MinItemHeight = 272,
                    MinItemWidth = 188,
                    MinRowSpacing = 10,
                },
                ItemTemplate = new FuncDataTemplate<HybridModelFile>((_, _) => BuildModelGridCard()),
            },
        };
        Interaction.GetBehaviors(modelGrid.Content as AvaloniaObject).Add(new ItemsRepeaterHiddenChangesBehavior());

        var emptyState = new StackPanel
        {
            Margin = new Thickness(0, 18, 0, 18),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            [!IsVisibleProperty] = new Binding("!HasResults"),
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontSize = 16,
                    FontWeight = FontWeight.SemiBold,
                    Text = "No models match your filters",
                },
                new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextFillColorSecondaryBrush"),
                    Text = "Try a broader search, or clear your filters.",
                    TextAlignment = TextAlignment.Center,
                },
                new Button
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    [!Button.CommandProperty] = new Binding("ClearFiltersCommand"),
                    Content = "Clear Filters",
                    [!IsVisibleProperty] = new Binding("HasActiveFilters"),
                },
            },
        };

        var resultsBorder = new Border
        {
            [Grid.RowProperty] = 3,
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("ControlStrokeColorDefaultBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Child = new Grid { Children = { modelList, modelGrid, emptyState } },
        };

        // Footer
        var footer = new SpacedGrid
        {
            [Grid.RowProperty] = 4,
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            ColumnSpacing = 8,
            Children =
            {
                new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        new TextBlock
                        {
                            VerticalAlignment = VerticalAlignment.Center,
                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                "TextFillColorSecondaryBrush"
                            ),
                            [!TextBlock.TextProperty] = new Binding("FilteredModels.Count")
                            {
                                StringFormat = "{0} models",
                            },
                        },
                        new TextBlock
                        {
                            FontSize = 11,
                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                "TextFillColorTertiaryBrush"
                            ),
                            Text = "Tips: Double-click or Enter to select, Ctrl+F to search, Esc to close.",
                        },
                    },
                },
                new Button
                {
                    [Grid.ColumnProperty] = 2,
                    MinWidth = 80,
                    [!Button.CommandProperty] = new Binding("OnCloseButtonClick"),
                    Content = "Cancel",
                },
                new Button
                {
                    [Grid.ColumnProperty] = 3,
                    MinWidth = 80,
                    Classes = { "accent" },
                    [!Button.CommandProperty] = new Binding("ConfirmModelCommand"),
                    [!Button.CommandParameterProperty] = new Binding("SelectedModel"),
                    Content = "Select",
                    [!IsEnabledProperty] = new Binding("SelectedModel")
                    {
                        Converter = ObjectConverters.IsNotNull,
                    },
                },
            },
        };

        Content = new SpacedGrid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto"),
            RowSpacing = 12,
            Children =
            {
                new TextBlock
                {
                    Margin = new Thickness(0, 0, 0, 4),
                    [!TextBlock.TextProperty] = new Binding("Title"),
                    [!StyledElement.ThemeProperty] = new DynamicResourceExtension("TitleTextBlockStyle"),
                },
                searchRow,
                filterRow,
                resultsBorder,
                footer,
            },
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// A null column leaves the icon in Grid column 0. In the category and sort buttons, column 4
    /// is the last Auto column, after the 6- and 8-pixel spacer columns 1 and 3.
    /// </summary>
    private static FASymbolIcon CreateChevronIcon(int? column)
    {
        // The chevron uses font size 12, a little smaller than the 14-pixel icons beside it. Its
        // secondary text brush is a dynamic resource, so it is resolved from the resource tree
        // once the icon is attached rather than being fixed here.
        var icon = new FASymbolIcon
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12,
            [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension("TextFillColorSecondaryBrush"),
            Symbol = FASymbol.ChevronDown,
        };

        // Only a non-null column is applied, so the base model button's StackPanel gets no Grid
        // attachment.
        if (column is { } col)
        {
            Grid.SetColumn(icon, col);
        }

        // A new icon is built on every call because an Avalonia control can have only one visual
        // parent, and each of the three dropdown buttons needs its own chevron.
        return icon;
    }

    /// <summary>
    /// Called once per repeater, so each repeater gets its own layout instance.
    /// </summary>
    private static FlowLayout CreateChipFlowLayout()
    {
        // Chips are laid out left to right with at least 4 pixels between them in both directions.
        // They wrap to a new line, starting at the left edge, once a row fills the flyout panel,
        // which is capped at a width of 400.
        return new FlowLayout
        {
            LineAlignment = FlowLayoutLineAlignment.Start,
            MinColumnSpacing = 4,
            MinRowSpacing = 4,
            Orientation = Orientation.Horizontal,
        };
    }

    /// <summary>
    /// The styles go into this control's own Styles collection, so their selectors apply within the
    /// dialog's subtree and not app-wide. The checked, hover and pressed rules further down depend
    /// on the order in which they are added here.
    /// </summary>
    private void AddStyles()
    {
        // Limited to scroll viewers inside list boxes, so the grid view's own ScrollViewer keeps
        // the default scroll bar look.
        Styles.Add(
            new Style(x => x.OfType<ListBox>().Descendant().OfType<ScrollViewer>())
            {
                Children =
                {
                    new Style(x => x.Nesting().Template().OfType<ScrollBar>())
                    {
                        // Applies to both scroll bar orientations. The next two styles narrow only
                        // the vertical bar to 14 and its thumb to a minimum of 10.
                        Setters = { new Setter(Layoutable.MarginProperty, new Thickness(2)) },
                    },
                    new Style(x => x.Nesting().Template().OfType<ScrollBar>().Class(":vertical"))
                    {
                        Setters = { new Setter(Layoutable.WidthProperty, 14d) },
                    },
                    new Style(x =>
                        x.Nesting().Template().OfType<ScrollBar>().Class(":vertical").Template().OfType<Thumb>()
                    )
                    {
                        Setters = { new Setter(Layoutable.MinWidthProperty, 10d) },
                    },
                },
            }
        );

        // Stretches item content so list cards fill the row width instead of shrinking to their
        // text.
        Styles.Add(
            new Style(x => x.OfType<ListBoxItem>())
            {
                Setters =
                {
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                },
            }
        );

        // This rule matches only Borders that carry the model-list-card class. The list row
        // template must tag its card Border with that class, or hovering a row gives no background
        // feedback.
        Styles.Add(
            new Style(x => x.OfType<Border>().Class("model-list-card").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(
                        Border.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorSecondaryBrush")
                    ),
                },
            }
        );

        // Selected and hovered list cards share one background, so selection is shown only by this
        // fill.
        Styles.Add(
            new Style(x =>
                x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Class("model-list-card")
            )
            {
                Setters =
                {
                    new Setter(
                        Border.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorSecondaryBrush")
                    ),
                },
            }
        );

        // Gives "segment" radio buttons the ToggleButton theme so they look like the toggle
        // buttons next to them.
        Styles.Add(
            new Style(x => x.OfType<RadioButton>().Class("segment"))
            {
                Setters =
                {
                    new Setter(StyledElement.ThemeProperty, new DynamicResourceExtension(typeof(ToggleButton))),
                },
            }
        );

        // Is<ToggleButton> also matches RadioButton subclasses, so these segment rules cover the
        // radio groups too. OfType would not match them.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment"))
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 32d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 0, 12, 0)),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                },
            }
        );

        // Only the outer corners of a segment group are rounded. For example, first is 4,0,0,4,
        // middle is 0 and last is 0,4,4,0, which joins three buttons into one pill.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class("first"))
            {
                Setters = { new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4, 0, 0, 4)) },
            }
        );

        // Middle segments have square corners on all sides so they join both neighbours. In this
        // view only the Checkpoints button of the folder-type group uses the middle class.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class("middle"))
            {
                Setters = { new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)) },
            }
        );

        // The grid-view button and the Diffusion Models button are the last segments. The NSFW
        // toggle has the segment class but no position class, so it keeps the theme's default
        // corner radius.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class("last"))
            {
                Setters = { new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0, 4, 4, 0)) },
            }
        );

        // The accent foreground follows the checked state.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class(":checked"))
            {
                Setters =
                {
                    new Setter(
                        TemplatedControl.ForegroundProperty,
                        new DynamicResourceExtension("AccentButtonForeground")
                    ),
                },
            }
        );

        // Added after the plain :checked rule so that, at equal specificity, this later hover
        // state wins. Keep this order.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class(":pointerover").Class(":checked"))
            {
                Setters =
                {
                    new Setter(
                        TemplatedControl.ForegroundProperty,
                        new DynamicResourceExtension("AccentButtonForegroundPointerOver")
                    ),
                },
            }
        );

        // Placed after the hover rule for the same reason, so the pressed foreground wins when the
        // button is both hovered and pressed.
        Styles.Add(
            new Style(x => x.Is<ToggleButton>().Class("segment").Class(":pressed").Class(":checked"))
            {
                Setters =
                {
                    new Setter(
                        TemplatedControl.ForegroundProperty,
                        new DynamicResourceExtension("AccentButtonForegroundPressed")
                    ),
                },
            }
        );

        // Height 32 matches the segment buttons, and the ComboBox border brush makes these buttons
        // read as dropdowns in the same row.
        Styles.Add(
            new Style(x => x.OfType<Button>().Class("filter-dropdown"))
            {
                Setters =
                {
                    new Setter(Layoutable.HeightProperty, 32d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(11, 0, 11, 0)),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(
                        TemplatedControl.BorderBrushProperty,
                        new DynamicResourceExtension("ComboBoxBorderBrush")
                    ),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                },
            }
        );

        // A transparent 1-pixel border reserves space, so the hover border below does not shift
        // the card's layout.
        Styles.Add(
            new Style(x => x.OfType<Border>().Class("model-grid-card"))
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, Brushes.Transparent),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BackgroundProperty, Brushes.Transparent),
                },
            }
        );

        // On hover only the brush colors change, never the thickness. The 1-pixel border reserved
        // by the rule above therefore keeps its size, and the card does not move under the
        // pointer.
        Styles.Add(
            new Style(x => x.OfType<Border>().Class("model-grid-card").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(
                        Border.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorSecondaryBrush")
                    ),
                    new Setter(
                        Border.BorderBrushProperty,
                        new DynamicResourceExtension("ControlStrokeColorSecondaryBrush")
                    ),
                },
            }
        );
    }
}
