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
using Avalonia.Media.Immutable;

namespace StabilityMatrix.Avalonia.Views
{
    public partial class ProgressManagerPage : global::StabilityMatrix.Avalonia.Controls.UserControlBase
    {
        private partial class XamlClosure_151
        {
            public static global::CompiledAvaloniaXaml.XamlIlContext.Context<ProgressManagerPage> CreateContext(IServiceProvider p)
            {
                // The root object is taken from the service provider when one is given; with a
                // null provider or no root service the context keeps no root object.
                var context = new global::CompiledAvaloniaXaml.XamlIlContext.Context<ProgressManagerPage>(p, new object[] { global::CompiledAvaloniaXaml.bcn.bii.Singleton }, "avares://StabilityMatrix.Avalonia/Views/ProgressManagerPage.axaml");
                if (p != null)
                {
                    var service = p.GetService(typeof(IRootObjectProvider));
                    if (service != null)
                    {
                        service = ((IRootObjectProvider)service).RootObject;
                        context.RootObject = (ProgressManagerPage)service;
                    }
                }
                return context;
            }

            /// <summary>
            /// Returns a fresh Border each call, so every card gets its own controls, bindings and
            /// transitions.
            /// </summary>
            public static object Build_2(IServiceProvider p)
            {
                var context = CreateContext(p);
                var inpc = new Func<WeakReference<object>, IPropertyInfo, IPropertyAccessor>(PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);

                void BindTo(AvaloniaObject target, AvaloniaProperty property, CompiledBindingPath path, BindingMode? mode)
                {
                    var extension = new CompiledBindingExtension(path);
                    if (mode.HasValue)
                    {
                        extension.Mode = mode.Value;
                    }
                    // The target property is set only while ProvideValue runs and cleared right
                    // after, so the next binding built on this shared context cannot pick up a
                    // stale target.
                    context.ProvideTargetProperty = property;
                    var binding = extension.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind(target, property, binding, null);
                }

                // Every progress field is read through the same first step, so all of them update
                // when that intermediate object is replaced, not only when its own properties
                // change.
                CompiledBindingPath ProgressPath(IPropertyInfo property) =>
                    new CompiledBindingPathBuilder(1)
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.xrq(), inpc)
                        .Property(property, inpc)
                        .Build();

                var border = new Border();
                context.IntermediateRoot = border;
                border.BeginInit();
                context.PushParent(border);
                border.Margin = new Thickness(4d, 4d, 4d, 4d);
                border.Padding = new Thickness(8d, 8d, 8d, 8d);
                border.Background = new ImmutableSolidColorBrush(570425344u);
                border.BorderBrush = new ImmutableSolidColorBrush(855638016u);
                border.BorderThickness = new Thickness(2d, 2d, 2d, 2d);
                border.CornerRadius = new CornerRadius(8d, 8d, 8d, 8d);

                var grid = new Grid();
                grid.BeginInit();
                border.Child = grid;
                context.PushParent(grid);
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
                    new CompiledBindingPathBuilder(1).Property(global::CompiledAvaloniaXaml.XamlIlHelpers.xrn(), inpc).Build(),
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
                // Visible only when the indeterminate flag is false; the indeterminate text below
                // binds the same flag without Not, so exactly one status line shows at a time.
                BindTo(
                    percentText,
                    Visual.IsVisibleProperty,
                    new CompiledBindingPathBuilder(1)
                        .Not()
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.xrq(), inpc)
                        .Property(global::CompiledAvaloniaXaml.XamlIlHelpers.tnp(), inpc)
                        .Build(),
                    null);

                var textRun = new Run();
                textRun.BeginInit();
                context.PushParent(textRun);
                BindTo(textRun, Run.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tnm()), BindingMode.OneWay);
                context.PopParent();
                textRun.EndInit();
                percentText.Inlines.Add(textRun);
                // The literal space separates the status text from the number; the percent sign
                // follows the number directly, so a value of 42 reads as "status 42%".
                percentText.Inlines.Add(" ");

                var valueRun = new Run();
                valueRun.BeginInit();
                context.PushParent(valueRun);
                BindTo(valueRun, Run.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tns()), BindingMode.OneWay);
                context.PopParent();
                valueRun.EndInit();
                percentText.Inlines.Add(valueRun);

                var percentSignRun = new Run();
                percentSignRun.BeginInit();
                percentSignRun.Text = "%";
                percentSignRun.EndInit();
                percentText.Inlines.Add(percentSignRun);
                context.PopParent();
                percentText.EndInit();

                var indeterminateText = new TextBlock();
                indeterminateText.BeginInit();
                stackPanel.Children.Add(indeterminateText);
                context.PushParent(indeterminateText);
                indeterminateText.MaxWidth = 250d;
                // This line has a 4 unit top and bottom margin while the percentage line has none,
                // so the two status lines sit at different heights.
                indeterminateText.Margin = new Thickness(0d, 4d, 0d, 4d);
                indeterminateText.HorizontalAlignment = HorizontalAlignment.Left;
                // Shows the bare status text while the length is unknown, with the same status
                // value the percentage line uses, so switching modes does not change the wording.
                BindTo(indeterminateText, Visual.IsVisibleProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tnp()), null);
                BindTo(indeterminateText, TextBlock.TextProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tnm()), BindingMode.OneWay);
                context.PopParent();
                indeterminateText.EndInit();

                context.PopParent();
                stackPanel.EndInit();

                var progressBar = new ProgressBar();
                progressBar.BeginInit();
                grid.Children.Add(progressBar);
                context.PushParent(progressBar);
                Grid.SetRow(progressBar, 1);
                Grid.SetColumn(progressBar, 0);
                // Spanning both columns lets the bar run under the Auto column as well as the star
                // column, across the full card width.
                Grid.SetColumnSpan(progressBar, 2);
                progressBar.Margin = new Thickness(0d, 8d, 0d, 4d);
                // The indeterminate flag both switches the bar's animation and picks the visible
                // status line above, so the bar and the text always agree.
                BindTo(progressBar, ProgressBar.IsIndeterminateProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tnp()), null);
                BindTo(progressBar, RangeBase.ValueProperty, ProgressPath(global::CompiledAvaloniaXaml.XamlIlHelpers.tns()), BindingMode.OneWay);
                // Each new Value eases to its target instead of jumping; 1,500,000 ticks is 150
                // ms.
                progressBar.Transitions = new Transitions
                {
                    new DoubleTransition
                    {
                        Property = RangeBase.ValueProperty,
                        Duration = TimeSpan.FromTicks(1500000L),
                        Easing = new SineEaseInOut(),
                    },
                };
                // Every PushParent is matched by a PopParent before the matching EndInit, so the
                // parent stack is empty again when the border is returned.
                context.PopParent();
                progressBar.EndInit();

                context.PopParent();
                grid.EndInit();
                context.PopParent();
                border.EndInit();
                return border;
            }
        }
    }
}
