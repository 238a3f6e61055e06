/*
 * Builds in code the rows of the page's Hugging Face file lists: one row for tree nodes that may
 * be folders or files, one for a flat list of files, and the item view used by the
 * destination-folder pickers. Each row is a two-column grid: the wide left cell shows a selection
 * checkbox with name and size, and the auto-sized right cell shows either a folder picker or an
 * installed badge. All bindings are string paths resolved against the row's data context, so
 * renaming a bound property breaks them without a compile error. Both row builders read
 * Application.Current resources while building, so they must run only after the application and
 * its resources exist.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Core.Models;
using Lang = StabilityMatrix.Avalonia.Languages;

namespace StabilityMatrix.Avalonia.Views;

public partial class HuggingFacePage : UserControlBase
{
    /// <summary>
    /// Expects a tree-node data context that exposes IsFolder, IsSelected, Label and
    /// SizeDescription, plus a nested HuggingFaceFile object for file rows. The left cell holds two
    /// controls, and the right cell holds two more; in each cell a visibility binding shows only
    /// one of them.
    /// </summary>
    private static Control BuildFileNodeItem()
    {
        // The star column takes the remaining width for the name, and the Auto column sizes to
        // whichever right-hand control is visible. If both right-hand controls are hidden, that
        // column collapses to nothing.
        return new Grid
        {
            Height = 36,
            Margin = new Thickness(0,1,18,1),
            ColumnDefinitions = new ColumnDefinitions() { new ColumnDefinition(1, GridUnitType.Star), new ColumnDefinition(0, GridUnitType.Auto)},
            Children =
            {
                // folder
                new StackPanel
                {
                    // This panel and the file checkbox below both sit in column 0. Their
                    // visibility bindings are opposite (IsFolder and !IsFolder), so a row shows
                    // either the folder layout or the file layout, never both.
                    [!IsVisibleProperty] = new Binding { Path = "IsFolder"},
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children = { new CheckBox
                    {
                        // This checkbox has no content, so zero MinWidth and Padding let it take
                        // only the width of its box. Its IsSelected binding is on the node itself,
                        // while file rows bind HuggingFaceFile.IsSelected.
                        MinWidth = 0,
                        Padding = new(0),
                        VerticalAlignment = VerticalAlignment.Center,
                        [!ToggleButton.IsCheckedProperty] = new Binding {Path = "IsSelected"},
                    
                        [ToolTip.TipProperty] = Lang.Resources.Label_SelectAllFilesInFolder
                    }, new Icon
                    {
                        VerticalAlignment = VerticalAlignment.Center, 
                        Value = "fa-solid fa-folder"
                    }, new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeight.SemiBold
                        , [!TextBlock.TextProperty] = new Binding{ Path = "Label" }
                    } , new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center, 
                        FontSize = 11, 
                        Opacity = .5,
                        [!TextBlock.TextProperty] = new Binding { Path = "SizeDescription"}
                    } }
                },
                
                // select file
                new CheckBox
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    [!ToggleButton.IsCheckedProperty] = new Binding {Path = "HuggingFaceFile.IsSelected"},
                    [!InputElement.IsEnabledProperty] = new Binding {Path = "!HuggingFaceFile.IsInstalled"},
                    [!IsVisibleProperty] = new Binding {Path = "!IsFolder"},
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal, 
                        Spacing = 6,
                        Children = { 
                            new Icon
                            {
                                // The file checkbox is disabled once HuggingFaceFile.IsInstalled
                                // is true, so an installed file keeps its current check state.
                                // Next to the file name, the size comes from
                                // HuggingFaceFile.SizeLabel rather than the node's
                                // SizeDescription.
                                VerticalAlignment = VerticalAlignment.Center,
                                Opacity = .6,
                                Value = "fa-regular fa-file",
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center, 
                                [!TextBlock.TextProperty] = new Binding{ Path = "Label"}
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center, 
                                FontSize = 11, 
                                Opacity = .5,
                                [!TextBlock.TextProperty] = new Binding{ Path = "HuggingFaceFile.SizeLabel"}
                            }
                        }
                    }
                },
                new ComboBox
                {
                    [Grid.ColumnProperty] = 1,
                    MinWidth = 170,
                    Margin = new Thickness(8, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    [!IsVisibleProperty] = new Binding
                    {
                        Path = "!HuggingFaceFile.IsInstalled",
                        FallbackValue = "False"
                    },
                    [!ItemsControl.ItemsSourceProperty] = new Binding{ Path = "HuggingFaceFile.Directories"},
                    [!ComboBox.SelectedItemProperty] = new Binding {Path = "HuggingFaceFile.SelectedDirectory", Mode = BindingMode.TwoWay},
                    ItemTemplate = new FuncDataTemplate<SharedFolderType>((_, _) => BuildSharedFolderItem()),
                    [ToolTip.TipProperty] = Lang.Resources.Label_DestinationFolder,
                },
                
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(8, 0, 8, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!IsVisibleProperty] = new Binding
                    {
                        Path = "HuggingFaceFile.IsInstalled",
                        FallbackValue = "False",
                        TargetNullValue = "False"
                    },
                    Orientation = Orientation.Horizontal,
                    Spacing = 5,
                    [!ToolTip.TipProperty] = new Binding
                    {
                        Path = "HuggingFaceFile.SelectedDirectory",
                        Converter = (IValueConverter)Application.Current!.FindResource("EnumDescriptionConverter")!,
                        StringFormat = Lang.Resources.Label_InstalledInFolder
                    },
                    Children =
                    {
                        new Icon
                        {
                            // This badge replaces the folder picker when the file is installed. If
                            // the HuggingFaceFile path cannot be resolved, FallbackValue keeps the
                            // badge hidden; if the value is null, TargetNullValue also keeps it
                            // hidden. Its tooltip passes SelectedDirectory through
                            // EnumDescriptionConverter into the Label_InstalledInFolder format.
                            // The icon brush uses a dynamic resource so it follows the current
                            // theme's success colour.
                            VerticalAlignment = VerticalAlignment.Center, 
                            Value = "fa-solid fa-circle-check",
                            [!Icon.ForegroundProperty] = new DynamicResourceExtension("SystemFillColorSuccessBrush")
                        },
                        new TextBlock
                        {
                            VerticalAlignment = VerticalAlignment.Center,
                            Opacity = .7,
                            Text = Lang.Resources.Label_Installed
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Builds the row of the flat file list: the file half of BuildFileNodeItem, bound to the file
    /// itself and showing its whole path, since the flat list has no folders.
    /// </summary>
    private static Control BuildFileTemplate()
    {
        // Uses the same layout as BuildFileNodeItem, but every path drops the HuggingFaceFile
        // prefix. The IsFolder switch is gone, and the bindings here have no FallbackValue or
        // TargetNullValue. The picker and the badge are still toggled by opposite IsInstalled
        // bindings in column 1.
        return new Grid
        {
            Height = 36,
            Margin = new Thickness(0,1,18,1),
            ColumnDefinitions = new ColumnDefinitions() { new ColumnDefinition(1, GridUnitType.Star), new ColumnDefinition(0, GridUnitType.Auto)},
            Children =
            {
                new CheckBox
                {
                    // The checkbox writes IsSelected straight onto the file item. It is disabled
                    // for installed files, as in the tree row.
                    VerticalAlignment = VerticalAlignment.Center,
                    [!ToggleButton.IsCheckedProperty] = new Binding {Path = "IsSelected"},
                    [!InputElement.IsEnabledProperty] = new Binding {Path = "!IsInstalled"},
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children = {
                            new Icon
                            {
                                // The flat list shows Path instead of Label, so files with the
                                // same name in different folders can be told apart.
                                VerticalAlignment = VerticalAlignment.Center,
                                Opacity = .6,
                                Value = "fa-regular fa-file",
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                [!TextBlock.TextProperty] = new Binding{ Path = "Path"}
                            },
                            new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                FontSize = 11,
                                Opacity = .5,
                                [!TextBlock.TextProperty] = new Binding{ Path = "SizeLabel"}
                            }
                        }
                    }
                },
                new ComboBox
                {
                    [Grid.ColumnProperty] = 1,
                    MinWidth = 170,
                    Margin = new Thickness(8, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    [!IsVisibleProperty] = new Binding { Path = "!IsInstalled" },
                    [!ItemsControl.ItemsSourceProperty] = new Binding{ Path = "Directories"},
                    [!ComboBox.SelectedItemProperty] = new Binding {Path = "SelectedDirectory", Mode = BindingMode.TwoWay},
                    ItemTemplate = new FuncDataTemplate<SharedFolderType>((_, _) => BuildSharedFolderItem()),
                    [ToolTip.TipProperty] = Lang.Resources.Label_DestinationFolder,
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(8, 0, 8, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    [!IsVisibleProperty] = new Binding { Path = "IsInstalled" },
                    Orientation = Orientation.Horizontal,
                    Spacing = 5,
                    [!ToolTip.TipProperty] = new Binding
                    {
                        Path = "SelectedDirectory",
                        Converter = (IValueConverter)Application.Current!.FindResource("EnumDescriptionConverter")!,
                        StringFormat = Lang.Resources.Label_InstalledInFolder
                    },
                    Children =
                    {
                        new Icon
                        {
                            // The tooltip reads SelectedDirectory, which the two-way picker
                            // binding sets on files that are not installed. Once the file is
                            // installed, the tooltip shows the folder last stored there.
                            VerticalAlignment = VerticalAlignment.Center,
                            Value = "fa-solid fa-circle-check",
                            [!Icon.ForegroundProperty] = new DynamicResourceExtension("SystemFillColorSuccessBrush")
                        },
                        new TextBlock
                        {
                            VerticalAlignment = VerticalAlignment.Center,
                            Opacity = .7,
                            Text = Lang.Resources.Label_Installed
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Builds the visual for each SharedFolderType entry in both folder pickers. It delegates to
    /// TemplateFactories.BuildEnumDescriptionText with the current application, which must
    /// therefore be non-null when a picker item is created.
    /// </summary>
    private static Control BuildSharedFolderItem() => TemplateFactories.BuildEnumDescriptionText(Application.Current!);
}
