/*
 * Builds the cards the progress manager page shows for each progress item: a rounded border around
 * a two-by-two grid, with text lines on top and a progress bar below. BuildProgressCard assembles
 * its tree step by step against a context from CreateContext. Each element is pushed as parent
 * while its compiled bindings are made, then popped before EndInit, so pushes and pops must stay
 * paired and nested. The other builders use string bindings through shared helpers: ProgressLines
 * makes the text column, Card wraps it with a side control and a bar, and CardButton makes icon
 * buttons. All bindings resolve against the card's DataContext: Title, State, IsCompleted and the
 * Progress object's Message, Percentage and IsIndeterminate.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.Views
{
    public partial class ProgressManagerPage : global::StabilityMatrix.Avalonia.Controls.UserControlBase
    {
        private partial class ProgressCardBuilder
        {
            /// <summary>
            /// Wraps the service provider in a context tied to the page's XAML resource, so
            /// bindings made later can ask it for parent stack, target property and root object.
            /// </summary>
            public static global::CompiledAvaloniaXaml.XamlIlContext.Context<ProgressManagerPage> CreateContext(IServiceProvider p)
            {
                var context = new global::CompiledAvaloniaXaml.XamlIlContext.Context<ProgressManagerPage>(p, new object[] { global::CompiledAvaloniaXaml.XamlIlNamespaceInfo.Provider.Singleton }, "avares://StabilityMatrix.Avalonia/Views/ProgressManagerPage.axaml");
                // With a null provider, or one that offers no IRootObjectProvider, RootObject is
                // left unset and the context is returned anyway.
                if (p != null)
                {
                    var service = p.GetService(typeof(IRootObjectProvider));
                    if (service != null)
                    {
                        service = ((IRootObjectProvider)service).RootObject;
                        // The cast throws if the provider's root object is not a
                        // ProgressManagerPage.
                        context.RootObject = (ProgressManagerPage)service;
                    }
                }
                return context;
            }

            public static object BuildProgressCard(IServiceProvider p)
            {
                var context = CreateContext(p);
                // Every path segment below is read through this accessor factory, which watches
                // objects implementing INotifyPropertyChanged, so a binding refreshes when the
                // item or its Progress raises PropertyChanged.
                var inpc = new Func<WeakReference<object>, IPropertyInfo, IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);

                // The target property is set on the context only while ProvideValue runs, so the
                // extension sees which property it serves; clearing it straight after keeps a
                // stale target out of the next binding. A null mode leaves the extension's default
                // mode in place.
                void BindTo(AvaloniaObject target, AvaloniaProperty property, CompiledBindingPath path, BindingMode? mode)
                {
                    var extension = new CompiledBindingExtension(path);
                    if (mode.HasValue)
                    {
                        extension.Mode = mode.Value;
                    }
                    context.ProvideTargetProperty = property;
                    var binding = extension.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    target.Bind(property, binding);
                }

                // Two-segment path from the item: first its Progress object, then the given
                // property of that report, so Progress.Percentage becomes
                // ProgressPath(Percentage).
                CompiledBindingPath ProgressPath(IPropertyInfo property) =>
                    new CompiledBindingPathBuilder()
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressItemProgressProperty(), inpc)
                        .Property(property, inpc)
                        .Build();

                var border = new Border();
                // The border is the card's root; it is returned at the end after every nested
                // parent has been popped.
                context.IntermediateRoot = border;
                border.BeginInit();
                context.PushParent(border);
                border.Margin = new Thickness(4d, 4d, 4d, 4d);
                border.Padding = new Thickness(8d, 8d, 8d, 8d);
                // ARGB brushes with only a small alpha over black: the fill is fainter than the
                // edge, so the card shows as a light shade with a slightly darker rim.
                border.Background = new ImmutableSolidColorBrush(0x22000000u);
                border.BorderBrush = new ImmutableSolidColorBrush(0x33000000u);
                border.BorderThickness = new Thickness(2d, 2d, 2d, 2d);
                border.CornerRadius = new CornerRadius(8d, 8d, 8d, 8d);

                var grid = new Grid();
                grid.BeginInit();
                border.Child = grid;
                context.PushParent(grid);
                // Star column for the text, Auto column for a side control; this builder adds
                // nothing to column 1, so it takes no width.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)),
                };
                grid.RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(1d, GridUnitType.Star)),
                    new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                };

                var stackPanel = new StackPanel();
                stackPanel.BeginInit();
                grid.Children.Add(stackPanel);
                context.PushParent(stackPanel);
                // Row 0 column 0 is the star cell, so the text column fills whatever the bar row
                // below leaves.
                Grid.SetRow(stackPanel, 0);
                Grid.SetColumn(stackPanel, 0);

                var headerText = new TextBlock();
                headerText.BeginInit();
                stackPanel.Children.Add(headerText);
                context.PushParent(headerText);
                headerText.Margin = new Thickness(0d, 0d, 0d, 0d);
                BindTo(
                    headerText,
                    TextBlock.TextProperty,
                    new CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressItemTitleProperty(), inpc).Build(),
                    BindingMode.OneWay);
                context.PopParent();
                headerText.EndInit();

                var percentText = new TextBlock();
                percentText.BeginInit();
                stackPanel.Children.Add(percentText);
                context.PushParent(percentText);
                percentText.MaxWidth = 250d;
                percentText.Margin = new Thickness(0d, 0d, 0d, 0d);
                percentText.HorizontalAlignment = HorizontalAlignment.Left;
                // Not() negates the result, so this line shows only while Progress.IsIndeterminate
                // is false; indeterminateText below uses the same flag unnegated, so one of the
                // two lines is visible at a time.
                BindTo(
                    percentText,
                    Visual.IsVisibleProperty,
                    new CompiledBindingPathBuilder()
                        .Not()
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressItemProgressProperty(), inpc)
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportIsIndeterminateProperty(), inpc)
                        .Build(),
                    null);

                var textRun = new Run();
                textRun.BeginInit();
                context.PushParent(textRun);
                BindTo(textRun, Run.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportMessageProperty()), BindingMode.OneWay);
                context.PopParent();
                textRun.EndInit();
                // Inline order builds the line: Message, a space, Percentage, then the literal
                // sign, e.g. "Downloading", 42 gives "Downloading 42%".
                percentText.Inlines.Add(textRun);
                percentText.Inlines.Add(" ");

                var valueRun = new Run();
                valueRun.BeginInit();
                context.PushParent(valueRun);
                BindTo(valueRun, Run.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportPercentageProperty()), BindingMode.OneWay);
                context.PopParent();
                valueRun.EndInit();
                percentText.Inlines.Add(valueRun);

                var percentSignRun = new Run();
                percentSignRun.BeginInit();
                percentSignRun.Text = "%";
                percentSignRun.EndInit();
                percentText.Inlines.Add(percentSignRun);
                // This pop closes percentText, which stayed the context's parent while both bound
                // runs were created.
                context.PopParent();
                percentText.EndInit();

                // Shows only the message while progress is indeterminate, since no percentage
                // applies then; its vertical margin spaces it from the title.
                var indeterminateText = new TextBlock();
                indeterminateText.BeginInit();
                stackPanel.Children.Add(indeterminateText);
                context.PushParent(indeterminateText);
                indeterminateText.MaxWidth = 250d;
                indeterminateText.Margin = new Thickness(0d, 4d, 0d, 4d);
                indeterminateText.HorizontalAlignment = HorizontalAlignment.Left;
                BindTo(indeterminateText, Visual.IsVisibleProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportIsIndeterminateProperty()), null);
                BindTo(indeterminateText, TextBlock.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportMessageProperty()), BindingMode.OneWay);
                context.PopParent();
                indeterminateText.EndInit();

                // Closes the stack panel before the bar is built, so the bar's bindings get the
                // grid as parent.
                context.PopParent();
                stackPanel.EndInit();

                var progressBar = new ProgressBar();
                progressBar.BeginInit();
                grid.Children.Add(progressBar);
                context.PushParent(progressBar);
                Grid.SetRow(progressBar, 1);
                Grid.SetColumn(progressBar, 0);
                // Spanning both columns lets the bar run under the text and under any side control
                // in the Auto column.
                Grid.SetColumnSpan(progressBar, 2);
                progressBar.Margin = new Thickness(0d, 8d, 0d, 4d);
                // IsIndeterminate follows the report, so the bar animates without a value while no
                // percentage is known.
                BindTo(progressBar, ProgressBar.IsIndeterminateProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportIsIndeterminateProperty()), null);
                BindTo(progressBar, RangeBase.ValueProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.ProgressReportPercentageProperty()), BindingMode.OneWay);
                // Each new Value eases to its target over 150 ms instead of jumping.
                progressBar.Transitions = new Transitions
                {
                    new DoubleTransition
                    {
                        Property = RangeBase.ValueProperty,
                        Duration = TimeSpan.FromMilliseconds(150),
                        Easing = new SineEaseInOut(),
                    },
                };
                context.PopParent();
                progressBar.EndInit();

                // Pops unwind in reverse of the pushes: grid, then border, leaving the context's
                // parent stack as it was on entry.
                context.PopParent();
                grid.EndInit();
                context.PopParent();
                border.EndInit();
                return border;
            }

            /// <summary>
            /// The pausable download card: BuildProgressCard's lines and bar, the state under the title,
            /// and pause, resume and cancel buttons that show only where they apply.
            /// </summary>
            public static object BuildPausableProgressCard(IServiceProvider p)
            {
                var lines = ProgressLines();
                // Index 1 puts the State line directly under the title and above the message lines
                // from ProgressLines.
                lines.Children.Insert(
                    1,
                    new TextBlock
                    {
                        FontSize = 11d,
                        [!TextBlock.TextProperty] = new Binding("State") { Mode = BindingMode.OneWay },
                    }
                );
                // Each button is visible only while its flag holds: pause while IsWorking, resume
                // while IsPaused, cancel while CanCancel.
                var buttons = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        CardButton("PauseCommand", "IsWorking", "Pause", FASymbol.Pause),
                        CardButton("ResumeCommand", "IsPaused", "Resume", FASymbol.Play),
                        CardButton("CancelCommand", "CanCancel", Languages.Resources.Action_Cancel, FASymbol.Cancel),
                    },
                };
                // Card moves the button row into the Auto column to the right of the text.
                return Card(lines, buttons);
            }

            /// <summary>
            /// The package install card: a package icon beside BuildProgressCard's lines; the bar goes when
            /// the install is finished.
            /// </summary>
            public static object BuildPackageInstallCard(IServiceProvider p)
            {
                // The left margin keeps the icon off the text column; centring aligns it with the
                // stacked lines.
                var icon = new FASymbolIcon
                {
                    Symbol = FASymbol.Library,
                    FontSize = 20d,
                    Margin = new Thickness(8d, 0d, 4d, 0d),
                    VerticalAlignment = VerticalAlignment.Center,
                };
                return Card(ProgressLines(), icon);
            }

            /// <summary>
            /// BuildProgressCard's card around the given lines, with the side control in the Auto column
            /// and the progress bar below both; the bar hides once the item is completed.
            /// </summary>
            private static Border Card(StackPanel lines, Control side)
            {
                // The side control's column is set before it joins the grid; lines keeps the
                // default row 0 and column 0. A control can have only one parent, so each card
                // needs fresh lines and side controls, which both callers create per call.
                Grid.SetColumn(side, 1);
                // Same size, margins, brushes and grid layout as BuildProgressCard, built here
                // with string bindings.
                return new Border
                {
                    Margin = new Thickness(4d),
                    Padding = new Thickness(8d),
                    Background = new ImmutableSolidColorBrush(0x22000000u),
                    BorderBrush = new ImmutableSolidColorBrush(0x33000000u),
                    BorderThickness = new Thickness(2d),
                    CornerRadius = new CornerRadius(8d),
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        RowDefinitions = new RowDefinitions("*,Auto"),
                        Children =
                        {
                            lines,
                            side,
                            new ProgressBar
                            {
                                [Grid.RowProperty] = 1,
                                [Grid.ColumnSpanProperty] = 2,
                                Margin = new Thickness(0d, 8d, 0d, 4d),
                                [!ProgressBar.IsIndeterminateProperty] = new Binding("Progress.IsIndeterminate"),
                                [!RangeBase.ValueProperty] = new Binding("Progress.Percentage") { Mode = BindingMode.OneWay },
                                [!Visual.IsVisibleProperty] = new Binding("!IsCompleted"),
                            },
                        },
                    },
                };
            }

            /// <summary>
            /// The title, then "message percent%" or, while indeterminate, the message alone.
            /// </summary>
            private static StackPanel ProgressLines()
            {
                // Hidden while indeterminate; the third TextBlock in the panel shows the message
                // alone in that case.
                var percentText = new TextBlock
                {
                    MaxWidth = 250d,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Visual.IsVisibleProperty] = new Binding("!Progress.IsIndeterminate"),
                };
                // The three runs plus the space give "message percent%", e.g. "Extracting", 75
                // gives "Extracting 75%".
                percentText.Inlines!.Add(new Run { [!Run.TextProperty] = new Binding("Progress.Message") { Mode = BindingMode.OneWay } });
                percentText.Inlines.Add(" ");
                percentText.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("Progress.Percentage") { Mode = BindingMode.OneWay } });
                percentText.Inlines.Add(new Run { Text = "%" });
                return new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            // Long titles are cut with an ellipsis rather than widening the text
                            // column.
                            [!TextBlock.TextProperty] = new Binding("Title") { Mode = BindingMode.OneWay },
                            TextTrimming = TextTrimming.CharacterEllipsis,
                        },
                        percentText,
                        new TextBlock
                        {
                            MaxWidth = 250d,
                            Margin = new Thickness(0d, 4d, 0d, 4d),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            [!Visual.IsVisibleProperty] = new Binding("Progress.IsIndeterminate"),
                            [!TextBlock.TextProperty] = new Binding("Progress.Message") { Mode = BindingMode.OneWay },
                        },
                    },
                };
            }

            /// <summary>
            /// Builds an icon-only button; command and visibility bind by path to the card's
            /// DataContext, and the tip text explains the icon.
            /// </summary>
            private static Button CardButton(string commandPath, string visiblePath, string tip, FASymbol symbol)
            {
                var button = new Button
                {
                    [!Button.CommandProperty] = new Binding(commandPath),
                    [!Visual.IsVisibleProperty] = new Binding(visiblePath),
                    Content = new FASymbolIcon { Symbol = symbol },
                };
                // Adds the transparent-full style class, so styles that select that class apply to
                // these buttons.
                button.Classes.Add("transparent-full");
                // Tooltip text comes straight from the caller: plain strings for pause and resume,
                // a localized resource for cancel.
                ToolTip.SetTip(button, tip);
                return button;
            }
        }
    }
}
