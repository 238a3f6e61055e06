/*
 * Builds, in code, the visual tree for one row of the model-organization preview list. Build
 * returns a bordered two-column grid. The left column is a thin colour bar that reflects the
 * item's status. The right column stacks the display name, the current path, an optional arrow and
 * target path, and an optional note. Every data-driven value is a compiled binding from
 * CreateBinding. The status bars also go through CreateStatusBinding, which needs the service
 * provider passed into Build to resolve the shared enum converter resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using FAIconElement = FluentAvalonia.UI.Controls.FAIconElement;
using FluentSymbol = FluentIcons.Common.Symbol;
using FluentSymbolIcon = FluentIcons.Avalonia.Fluent.SymbolIcon;

namespace StabilityMatrix.Avalonia.Views.Dialogs
{
    public partial class OrganizeModelsDialog : global::StabilityMatrix.Avalonia.Controls.UserControlBase
    {
        private partial class PreviewItemTemplate
        {
            /// <summary>
            /// Comma-separated font fallback list that Avalonia's FontFamily parses in order, so
            /// paths render in the first listed monospace font installed on the machine.
            /// </summary>
            private const string MonospaceFonts = "Cascadia Code,Consolas,Menlo,Monospace,DejaVu Sans Mono,monospace";

            /// <summary>
            /// Creates a fresh control tree on every call. The bindings carry no source, so they
            /// resolve against whatever data context the row is given. The service provider must be
            /// able to resolve the EnumBoolConverter static resource, or building the status bars
            /// fails.
            /// </summary>
            public static object Build(IServiceProvider serviceProvider)
            {
                var root = new Border();
                root.Classes.Add("preview-item");

                var grid = new Grid();
                root.Child = grid;
                // The first column is 4 pixels wide to hold the status bar, and the star column
                // gives the details panel all remaining width.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(4, GridUnitType.Pixel),
                    new ColumnDefinition(1, GridUnitType.Star)
                };
                // Puts a 12-pixel gap between the status bar and the text, in addition to the
                // column widths.
                grid.ColumnSpacing = 12;

                // Status indicator bar
                var statusBar = new Panel();
                grid.Children.Add(statusBar);
                // Matches the bar's width to the 4-pixel first column.
                statusBar.Width = 4;
                statusBar.HorizontalAlignment = HorizontalAlignment.Stretch;

                var readyIndicator = new Border();
                statusBar.Children.Add(readyIndicator);
                // The Ready bar uses a fixed brush built from a literal ARGB value, unlike the
                // other three bars, which take theme resources and so follow theme changes.
                readyIndicator.Background = new ImmutableSolidColorBrush(0xFF4CAF50u);
                readyIndicator.CornerRadius = new CornerRadius(2);
                // All four indicators sit in the same Panel and overlap. Each is visible only when
                // the bound Status equals its own enum value. For example, with Status = Conflict
                // only the critical-brush bar shows.
                readyIndicator.Bind(
                    Visual.IsVisibleProperty,
                    CreateStatusBinding(serviceProvider, ModelOrganizationPreviewStatus.Ready)
                );

                statusBar.Children.Add(
                    CreateStatusIndicator(
                        serviceProvider,
                        "SystemFillColorCriticalBrush",
                        ModelOrganizationPreviewStatus.Conflict
                    )
                );
                statusBar.Children.Add(
                    CreateStatusIndicator(
                        serviceProvider,
                        "SystemFillColorCautionBrush",
                        ModelOrganizationPreviewStatus.Skipped
                    )
                );
                statusBar.Children.Add(
                    CreateStatusIndicator(
                        serviceProvider,
                        "TextFillColorTertiaryBrush",
                        ModelOrganizationPreviewStatus.Unchanged
                    )
                );

                // Details
                var details = new StackPanel();
                grid.Children.Add(details);
                // Places the details in the star column. Without this call the panel would default
                // to column 0 and overlap the status bar.
                Grid.SetColumn(details, 1);
                details.Spacing = 3;

                var nameText = new TextBlock();
                details.Children.Add(nameText);
                nameText.FontSize = 11;
                nameText.Bind(
                    TextBlock.ForegroundProperty,
                    new DynamicResourceExtension("TextFillColorTertiaryBrush")
                );
                // The item name is drawn small and in the tertiary colour, so the path beneath it
                // is the dominant text.
                nameText.Bind(
                    TextBlock.TextProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemDisplayNameProperty())
                );

                var currentPathText = new TextBlock();
                details.Children.Add(currentPathText);
                currentPathText.FontFamily = new FontFamily(MonospaceFonts);
                currentPathText.FontSize = 12;
                currentPathText.Bind(
                    TextBlock.ForegroundProperty,
                    new DynamicResourceExtension("TextFillColorSecondaryBrush")
                );
                currentPathText.Bind(
                    TextBlock.TextProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemCurrentPathProperty())
                );
                // Long paths are cut with an ellipsis on a single line. The tooltip bound below
                // shows the full path text.
                currentPathText.TextTrimming = TextTrimming.CharacterEllipsis;
                currentPathText.TextWrapping = TextWrapping.NoWrap;
                currentPathText.Bind(
                    ToolTip.TipProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemCurrentPathProperty())
                );

                var targetRow = new StackPanel();
                details.Children.Add(targetRow);
                // This binding drives visibility, not text. The converter turns a null or empty
                // TargetPath into false, which hides the arrow and target path together.
                var targetVisibleBinding = CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemTargetPathProperty());
                targetVisibleBinding.Converter = StringConverters.IsNotNullOrEmpty;
                targetRow.Bind(Visual.IsVisibleProperty, targetVisibleBinding);
                targetRow.Orientation = Orientation.Horizontal;
                targetRow.Spacing = 6;

                var arrowIcon = new FluentSymbolIcon();
                targetRow.Children.Add(arrowIcon);
                arrowIcon.FontSize = 12;
                arrowIcon.Bind(
                    FAIconElement.ForegroundProperty,
                    new DynamicResourceExtension("AccentTextFillColorPrimaryBrush")
                );
                // The arrow between current and target path.
                arrowIcon.Symbol = FluentSymbol.ArrowRight;

                var targetPathText = new TextBlock();
                targetRow.Children.Add(targetPathText);
                targetPathText.FontFamily = new FontFamily(MonospaceFonts);
                targetPathText.FontSize = 12;
                targetPathText.Bind(
                    TextBlock.TextProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemTargetPathProperty())
                );
                targetPathText.TextTrimming = TextTrimming.CharacterEllipsis;
                targetPathText.TextWrapping = TextWrapping.NoWrap;
                targetPathText.Bind(
                    ToolTip.TipProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemTargetPathProperty())
                );

                var noteText = new TextBlock();
                details.Children.Add(noteText);
                noteText.FontSize = 11;
                noteText.Bind(
                    TextBlock.ForegroundProperty,
                    new DynamicResourceExtension("TextFillColorTertiaryBrush")
                );
                // As with the target row, an empty or null Note hides the note line, so it takes
                // no vertical space.
                var noteVisibleBinding = CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemNoteProperty());
                noteVisibleBinding.Converter = StringConverters.IsNotNullOrEmpty;
                noteText.Bind(Visual.IsVisibleProperty, noteVisibleBinding);
                noteText.Bind(
                    TextBlock.TextProperty,
                    CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemNoteProperty())
                );
                // Unlike the paths, the note wraps rather than being trimmed, so the whole note is
                // always readable.
                noteText.TextWrapping = TextWrapping.Wrap;

                return root;
            }

            /// <summary>
            /// Builds one overlapping status bar whose colour follows the named theme resource. It
            /// is shown only for the given status.
            /// </summary>
            private static Border CreateStatusIndicator(
                IServiceProvider serviceProvider,
                string brushKey,
                ModelOrganizationPreviewStatus status
            )
            {
                var indicator = new Border();
                indicator.Bind(Border.BackgroundProperty, new DynamicResourceExtension(brushKey));
                indicator.CornerRadius = new CornerRadius(2);
                indicator.Bind(Visual.IsVisibleProperty, CreateStatusBinding(serviceProvider, status));
                return indicator;
            }

            /// <summary>
            /// Makes a new Status binding on each call. Because bindings cannot share converter
            /// parameters, each indicator needs its own binding.
            /// </summary>
            private static CompiledBindingExtension CreateStatusBinding(
                IServiceProvider serviceProvider,
                ModelOrganizationPreviewStatus status
            )
            {
                var binding = CreateBinding(global::CompiledAvaloniaXaml.XamlIlHelpers.PreviewItemStatusProperty());
                // Resolves the converter through the service provider at build time. The cast
                // throws if that resource key resolves to something that is not an
                // IValueConverter.
                binding.Converter = (IValueConverter)
                    new StaticResourceExtension("EnumBoolConverter").ProvideValue(serviceProvider);
                // The converter compares the bound Status against this value to produce the
                // visibility boolean.
                binding.ConverterParameter = status;
                return binding;
            }

            /// <summary>
            /// Builds a single-property compiled binding path whose accessor listens for
            /// INotifyPropertyChanged, so text and visibility update when the item's property
            /// changes.
            /// </summary>
            private static CompiledBindingExtension CreateBinding(IPropertyInfo property)
            {
                return new CompiledBindingExtension(
                    new CompiledBindingPathBuilder()
                        .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()
                );
            }
        }
    }
}
