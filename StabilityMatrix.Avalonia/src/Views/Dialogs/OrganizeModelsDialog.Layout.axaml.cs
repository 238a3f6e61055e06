/*
 * Builds the organize-models dialog in code: it adds filter-chip and preview-item styles, then
 * assembles a five-row grid of header, pattern card, filter chips and banners, preview list and
 * buttons, all bound by path to the data context. The pattern text box is registered by name and
 * anchors the format-variables tip.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using ItemsRepeater = FluentAvalonia.UI.Controls.ItemsRepeater;
using StackLayout = FluentAvalonia.UI.Controls.StackLayout;
using TeachingTip = FluentAvalonia.UI.Controls.TeachingTip;
using TeachingTipPlacementMode = FluentAvalonia.UI.Controls.TeachingTipPlacementMode;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class OrganizeModelsDialog : UserControlBase
{
    /// <summary>
    /// The name scope is attached to the control and completed only after the whole tree, including
    /// the tip that targets the text box, has been assigned to Content.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Resources["EnumBoolConverter"] = new EnumBoolConverter();

        // Filter chip styles
        Styles.Add(
            new Style(x => x.OfType<ToggleButton>().Class("filter-chip"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 7)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(16)),
                    new Setter(Layoutable.MinHeightProperty, 34d),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                }
            }
        );

        Styles.Add(
            new Style(x =>
                x.OfType<ToggleButton>()
                    .Class("filter-chip")
                    .Class(":unchecked")
                    .Template()
                    .OfType<ContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters =
                {
                    new Setter(
                        ContentPresenter.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorTransparentBrush")
                    ),
                    new Setter(
                        ContentPresenter.BorderBrushProperty,
                        new DynamicResourceExtension("ControlStrokeColorDefaultBrush")
                    ),
                    new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1.5)),
                }
            }
        );

        Styles.Add(
            new Style(x => x.OfType<ToggleButton>().Class("filter-chip").Class(":unchecked"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 0.75) }
            }
        );

        Styles.Add(
            new Style(x =>
                x.OfType<ToggleButton>()
                    .Class("filter-chip")
                    .Class(":unchecked")
                    .Class(":pointerover")
                    .Template()
                    .OfType<ContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters =
                {
                    new Setter(
                        ContentPresenter.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorDefaultBrush")
                    ),
                    new Setter(
                        ContentPresenter.BorderBrushProperty,
                        new DynamicResourceExtension("ControlStrokeColorSecondaryBrush")
                    ),
                    new Setter(
                        TextElement.ForegroundProperty,
                        new DynamicResourceExtension("TextFillColorPrimaryBrush")
                    ),
                }
            }
        );

        Styles.Add(
            new Style(x =>
                x.OfType<ToggleButton>()
                    .Class("filter-chip")
                    .Class(":checked")
                    .Template()
                    .OfType<ContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters =
                {
                    new Setter(
                        ContentPresenter.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorSecondaryBrush")
                    ),
                    new Setter(
                        ContentPresenter.BorderBrushProperty,
                        new DynamicResourceExtension("SystemAccentColor")
                    ),
                    new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1.5)),
                    new Setter(
                        TextElement.ForegroundProperty,
                        new DynamicResourceExtension("TextFillColorPrimaryBrush")
                    ),
                }
            }
        );

        Styles.Add(
            new Style(x =>
                x.OfType<ToggleButton>()
                    .Class("filter-chip")
                    .Class(":checked")
                    .Class(":pointerover")
                    .Template()
                    .OfType<ContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters =
                {
                    new Setter(
                        ContentPresenter.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorTertiaryBrush")
                    ),
                    new Setter(
                        ContentPresenter.BorderBrushProperty,
                        new DynamicResourceExtension("SystemAccentColorLight1")
                    ),
                    new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1.5)),
                    new Setter(
                        TextElement.ForegroundProperty,
                        new DynamicResourceExtension("TextFillColorPrimaryBrush")
                    ),
                }
            }
        );

        Styles.Add(
            new Style(x =>
                x.OfType<ToggleButton>()
                    .Class("filter-chip")
                    .Class(":checked")
                    .Class(":pressed")
                    .Template()
                    .OfType<ContentPresenter>()
                    .Name("PART_ContentPresenter")
            )
            {
                Setters =
                {
                    new Setter(
                        ContentPresenter.BackgroundProperty,
                        new DynamicResourceExtension("ControlFillColorDefaultBrush")
                    ),
                    new Setter(
                        ContentPresenter.BorderBrushProperty,
                        new DynamicResourceExtension("SystemAccentColorDark1")
                    ),
                    new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1.5)),
                    new Setter(
                        TextElement.ForegroundProperty,
                        new DynamicResourceExtension("TextFillColorPrimaryBrush")
                    ),
                }
            }
        );

        // Preview item style
        Styles.Add(
            new Style(x => x.OfType<Border>().Class("preview-item"))
            {
                Setters =
                {
                    new Setter(Decorator.PaddingProperty, new Thickness(10, 8)),
                    new Setter(
                        Border.BackgroundProperty,
                        new DynamicResourceExtension("CardBackgroundFillColorDefaultBrush")
                    ),
                    new Setter(
                        Border.BorderBrushProperty,
                        new DynamicResourceExtension("ControlStrokeColorDefaultBrush")
                    ),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                }
            }
        );

        // Naming pattern input
        var organizePatternTextBox = new TextBox
        {
            Name = "OrganizePatternTextBox",
            FontFamily = new FontFamily("Cascadia Code,Consolas,Menlo,Monospace,DejaVu Sans Mono,monospace"),
            FontSize = 13,
            [!TextBox.TextProperty] = new Binding("OrganizePattern"),
            Watermark = "{base_model}/{file_name}",
            InnerRightContent = new Button
            {
                Margin = new Thickness(0, 0, 4, 0),
                Padding = new Thickness(6),
                Classes = { "transparent-full" },
                [!Button.CommandProperty] = new Binding("ShowFormatVariablesCommand"),
                [ToolTip.TipProperty] = Languages.Resources.Tooltip_ShowAvailableVariables,
                Content = new SymbolIcon { FontSize = 16, Symbol = Symbol.BracesVariable }
            }
        };
        nameScope.Register("OrganizePatternTextBox", organizePatternTextBox);

        Interaction
            .GetBehaviors(organizePatternTextBox)
            .Add(
                new EventTriggerBehavior
                {
                    EventName = "GotFocus",
                    Actions =
                    {
                        new InvokeCommandAction
                        {
                            [!InvokeCommandAction.CommandProperty] = new Binding("PatternFocusedCommand")
                        }
                    }
                }
            );

        // Header
        var headerPanel = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock
                {
                    Text = Languages.Resources.Label_OrganizeModels,
                    [!ThemeProperty] = new DynamicResourceExtension("TitleTextBlockStyle")
                },
                new TextBlock
                {
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextFillColorSecondaryBrush"),
                    Text = Languages.Resources.Text_OrganizeModelsDescription,
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };

        // Pattern card
        var patternCard = new Card
        {
            [Grid.RowProperty] = 1,
            Padding = new Thickness(16),
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                        Children =
                        {
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 14,
                                FontWeight = FontWeight.SemiBold,
                                Text = Languages.Resources.Label_NamingPattern
                            },
                            new TextBlock
                            {
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(12, 0, 0, 0),
                                HorizontalAlignment = HorizontalAlignment.Right,
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                    "TextFillColorTertiaryBrush"
                                ),
                                [!TextBlock.TextProperty] = new Binding("PatternPreviewText"),
                                TextTrimming = TextTrimming.CharacterEllipsis
                            }
                        }
                    },
                    organizePatternTextBox,
                    new StackPanel
                    {
                        [!IsVisibleProperty] = new Binding("PatternError")
                        {
                            Converter = StringConverters.IsNotNullOrEmpty
                        },
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new SymbolIcon
                            {
                                FontSize = 14,
                                [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension(
                                    "SystemFillColorCriticalBrush"
                                ),
                                Symbol = Symbol.ErrorCircle
                            },
                            new TextBlock
                            {
                                FontSize = 12,
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                    "SystemFillColorCriticalBrush"
                                ),
                                [!TextBlock.TextProperty] = new Binding("PatternError")
                            }
                        }
                    }
                }
            }
        };

        // Filters and banners
        var filterPanel = new StackPanel
        {
            [Grid.RowProperty] = 2,
            Spacing = 8,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    ColumnSpacing = 12,
                    Children =
                    {
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 0,
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            Children =
                            {
                                new ToggleButton
                                {
                                    Classes = { "filter-chip" },
                                    [!ToggleButton.IsCheckedProperty] = new Binding("ShowReady"),
                                    [ToolTip.TipProperty] = Languages.Resources.Tooltip_ShowReadyFiles,
                                    Content = new StackPanel
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 8,
                                        Children =
                                        {
                                            new Border
                                            {
                                                Width = 9,
                                                Height = 9,
                                                Background = new ImmutableSolidColorBrush(0xFF4CAF50),
                                                CornerRadius = new CornerRadius(5)
                                            },
                                            new TextBlock
                                            {
                                                FontWeight = FontWeight.SemiBold,
                                                [!TextBlock.TextProperty] = new Binding("Summary.ReadyCount")
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                                    "TextFillColorSecondaryBrush"
                                                ),
                                                Text = Languages.Resources.Label_Ready
                                            }
                                        }
                                    }
                                },
                                new ToggleButton
                                {
                                    Classes = { "filter-chip" },
                                    [!ToggleButton.IsCheckedProperty] = new Binding("ShowConflict"),
                                    [ToolTip.TipProperty] = Languages.Resources.Tooltip_ShowConflictFiles,
                                    Content = new StackPanel
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 8,
                                        Children =
                                        {
                                            new Border
                                            {
                                                Width = 9,
                                                Height = 9,
                                                [!Border.BackgroundProperty] = new DynamicResourceExtension(
                                                    "SystemFillColorCriticalBrush"
                                                ),
                                                CornerRadius = new CornerRadius(5)
                                            },
                                            new TextBlock
                                            {
                                                FontWeight = FontWeight.SemiBold,
                                                [!TextBlock.TextProperty] = new Binding("Summary.ConflictCount")
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                                    "TextFillColorSecondaryBrush"
                                                ),
                                                Text = Languages.Resources.Label_Conflict
                                            }
                                        }
                                    }
                                },
                                new ToggleButton
                                {
                                    Classes = { "filter-chip" },
                                    [!ToggleButton.IsCheckedProperty] = new Binding("ShowSkipped"),
                                    [ToolTip.TipProperty] = Languages.Resources.Tooltip_ShowSkippedFiles,
                                    Content = new StackPanel
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 8,
                                        Children =
                                        {
                                            new Border
                                            {
                                                Width = 9,
                                                Height = 9,
                                                [!Border.BackgroundProperty] = new DynamicResourceExtension(
                                                    "SystemFillColorCautionBrush"
                                                ),
                                                CornerRadius = new CornerRadius(5)
                                            },
                                            new TextBlock
                                            {
                                                FontWeight = FontWeight.SemiBold,
                                                [!TextBlock.TextProperty] = new Binding("Summary.SkippedCount")
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                                    "TextFillColorSecondaryBrush"
                                                ),
                                                Text = Languages.Resources.Label_Skipped
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 2,
                            VerticalAlignment = VerticalAlignment.Center,
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            Children =
                            {
                                new SymbolIcon
                                {
                                    FontSize = 13,
                                    [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension(
                                        "TextFillColorTertiaryBrush"
                                    ),
                                    Symbol = Symbol.Folder
                                },
                                new TextBlock
                                {
                                    MaxWidth = 500,
                                    FontSize = 12,
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                        "TextFillColorTertiaryBrush"
                                    ),
                                    [!TextBlock.TextProperty] = new Binding("Summary.DestinationRoot"),
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    [!ToolTip.TipProperty] = new Binding("Summary.DestinationRoot")
                                }
                            }
                        }
                    }
                },
                new Border
                {
                    Padding = new Thickness(14, 10),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("ControlFillColorDefaultBrush"),
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("ControlStrokeColorDefaultBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    [!IsVisibleProperty] = new Binding("IsMetadataBannerVisible"),
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        ColumnSpacing = 12,
                        Children =
                        {
                            new SymbolIcon
                            {
                                [Grid.ColumnProperty] = 0,
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 18,
                                [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension(
                                    "SystemFillColorCautionBrush"
                                ),
                                Symbol = Symbol.Warning
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                VerticalAlignment = VerticalAlignment.Center,
                                Spacing = 2,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        FontSize = 13,
                                        FontWeight = FontWeight.SemiBold,
                                        Text = Languages.Resources.Label_MetadataNeeded
                                    },
                                    new TextBlock
                                    {
                                        FontSize = 12,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                            "TextFillColorSecondaryBrush"
                                        ),
                                        [!IsVisibleProperty] = new Binding("HasMissingMetadata"),
                                        [!TextBlock.TextProperty] = new Binding("MissingMetadataText"),
                                        TextWrapping = TextWrapping.Wrap
                                    },
                                    new TextBlock
                                    {
                                        FontSize = 12,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                            "TextFillColorSecondaryBrush"
                                        ),
                                        [!IsVisibleProperty] = new Binding("HasOutdatedMetadata"),
                                        [!TextBlock.TextProperty] = new Binding("OutdatedMetadataText"),
                                        TextWrapping = TextWrapping.Wrap
                                    }
                                }
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 2,
                                VerticalAlignment = VerticalAlignment.Center,
                                Orientation = Orientation.Horizontal,
                                Spacing = 8,
                                Children =
                                {
                                    new Button
                                    {
                                        [!Button.CommandProperty] = new Binding("FindMetadataCommand"),
                                        Content = Languages.Resources.Action_FindMetadata,
                                        [!IsVisibleProperty] = new Binding("HasMissingMetadata")
                                    },
                                    new Button
                                    {
                                        [!Button.CommandProperty] = new Binding("UpdateMetadataCommand"),
                                        Content = Languages.Resources.Action_UpdateMetadata,
                                        [!IsVisibleProperty] = new Binding("HasOutdatedMetadata")
                                    }
                                }
                            }
                        }
                    }
                },
                new Border
                {
                    Padding = new Thickness(14, 10),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("ControlFillColorDefaultBrush"),
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("ControlStrokeColorDefaultBrush"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(8),
                    [!IsVisibleProperty] = new Binding("IsNothingToMove"),
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        ColumnSpacing = 12,
                        Children =
                        {
                            new SymbolIcon
                            {
                                [Grid.ColumnProperty] = 0,
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 18,
                                [!FAIconElement.ForegroundProperty] = new DynamicResourceExtension(
                                    "AccentFillColorDefaultBrush"
                                ),
                                Symbol = Symbol.Info
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                VerticalAlignment = VerticalAlignment.Center,
                                Spacing = 2,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        FontSize = 13,
                                        FontWeight = FontWeight.SemiBold,
                                        Text = Languages.Resources.Label_NothingWillMove
                                    },
                                    new TextBlock
                                    {
                                        FontSize = 12,
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(
                                            "TextFillColorSecondaryBrush"
                                        ),
                                        [!TextBlock.TextProperty] = new Binding("NothingToMoveText"),
                                        TextWrapping = TextWrapping.Wrap
                                    }
                                }
                            },
                            new Button
                            {
                                [Grid.ColumnProperty] = 2,
                                VerticalAlignment = VerticalAlignment.Center,
                                [!Button.CommandProperty] = new Binding("NothingToMoveActionCommand"),
                                [!ContentControl.ContentProperty] = new Binding("NothingToMoveActionText")
                            }
                        }
                    }
                }
            }
        };

        // Preview list
        var previewCard = new Card
        {
            [Grid.RowProperty] = 3,
            Padding = new Thickness(6),
            VerticalAlignment = VerticalAlignment.Stretch,
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("*,Auto"),
                Children =
                {
                    new ScrollViewer
                    {
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                        Content = new ItemsRepeater
                        {
                            [!ItemsRepeater.ItemsSourceProperty] = new Binding("PreviewItems"),
                            Layout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 0 },
                            ItemTemplate = new FuncDataTemplate<ModelOrganizationPreviewItem>(
                                (_, _) => BuildPreviewItem()
                            )
                        }
                    },
                    new ToggleButton
                    {
                        [Grid.RowProperty] = 1,
                        Margin = new Thickness(0, 6, 0, 0),
                        Padding = new Thickness(8, 4),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        [!ToggleButton.IsCheckedProperty] = new Binding("ShowAllItems"),
                        [!IsVisibleProperty] = new Binding("!!HiddenItemCount"),
                        Content = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            Children =
                            {
                                new SymbolIcon { FontSize = 14, Symbol = Symbol.ChevronDown },
                                new TextBlock
                                {
                                    FontSize = 12,
                                    [!TextBlock.TextProperty] = new Binding("ShowMoreText")
                                }
                            }
                        }
                    }
                }
            }
        };

        // Dialog buttons
        var buttonPanel = new StackPanel
        {
            [Grid.RowProperty] = 4,
            HorizontalAlignment = HorizontalAlignment.Right,
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Button
                {
                    MinWidth = 80,
                    [!Button.CommandProperty] = new Binding("OnCloseButtonClick"),
                    Content = Languages.Resources.Action_Cancel
                },
                new Button
                {
                    MinWidth = 120,
                    Classes = { "accent" },
                    [!Button.CommandProperty] = new Binding("OrganizeCommand"),
                    Content = Languages.Resources.Action_Organize,
                    [!IsEnabledProperty] = new Binding("CanOrganize")
                }
            }
        };

        // Format variables tip
        var formatVariablesTip = new TeachingTip
        {
            Title = Languages.Resources.TeachingTip_FormatVariablesTitle,
            [Grid.RowProperty] = 1,
            [!TeachingTip.IsOpenProperty] = new Binding("IsFormatVariablesTipOpen") { Mode = BindingMode.TwoWay },
            PreferredPlacement = TeachingTipPlacementMode.BottomLeft,
            Target = organizePatternTextBox,
            Content = new DataGrid
            {
                AutoGenerateColumns = true,
                [!DataGrid.ItemsSourceProperty] = new Binding("FormatVariables")
            }
        };

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto"),
            RowSpacing = 12,
            Children =
            {
                headerPanel,
                patternCard,
                filterPanel,
                previewCard,
                buttonPanel,
                formatVariablesTip
            }
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
