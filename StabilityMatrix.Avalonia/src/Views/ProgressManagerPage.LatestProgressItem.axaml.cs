/*
 * Builds, in code rather than markup, a bordered card that shows the most recent progress item: a
 * two-column text area, a button that opens the progress dialog, and a progress bar along the
 * bottom. Every displayed value comes from bindings resolved against the DataContext the returned
 * control inherits. Most paths sit under LatestProgressItem, and the button's command comes from
 * ShowProgressDialog on the DataContext itself. IsIndeterminate decides which of two text lines is
 * visible and whether the bar shows a fill or an indeterminate animation.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class ProgressManagerPage : UserControlBase
{
    private partial class TemplateBuilder
    {
        public static object BuildLatestProgressItem(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                Margin = new Thickness(4, 4, 4, 4),
                Padding = new Thickness(8, 8, 8, 8),
                Background = new ImmutableSolidColorBrush(0x22000000u),
                BorderBrush = new ImmutableSolidColorBrush(0x33000000u),
                BorderThickness = new Thickness(2, 2, 2, 2),
                CornerRadius = new CornerRadius(8, 8, 8, 8)
            };

            // The star column gives the text all remaining width, and the auto column sizes to the
            // button. The star top row holds the text and button, and the auto bottom row fits the
            // progress bar.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                },
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(1, GridUnitType.Star)),
                    new RowDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            border.Child = grid;

            var textPanel = new StackPanel();
            grid.Children.Add(textPanel);
            Grid.SetRow(textPanel, 0);
            Grid.SetColumn(textPanel, 0);

            var titleText = new TextBlock
            {
                MaxWidth = 300,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            textPanel.Children.Add(titleText);
            titleText.Bind(
                TextBlock.TextProperty,
                new Binding("LatestProgressItem.Title") { Mode = BindingMode.OneWay }
            );
            titleText.TextTrimming = TextTrimming.CharacterEllipsis;
            titleText.TextWrapping = TextWrapping.NoWrap;

            var progressText = new TextBlock
            {
                MaxWidth = 300,
                Margin = new Thickness(0, 4, 0, 4),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            textPanel.Children.Add(progressText);
            // The leading "!" negates the bound bool, so this line appears only for determinate
            // progress. It is the exact opposite of stateText's visibility binding, so one of the
            // two lines shows at a time.
            progressText.Bind(Visual.IsVisibleProperty, new Binding("!LatestProgressItem.IsIndeterminate"));

            // The runs compose "State Progress%". For example, State "Downloading" and Progress 42
            // render as "Downloading 42%".
            var stateRun = new Run();
            stateRun.Bind(Run.TextProperty, new Binding("LatestProgressItem.State") { Mode = BindingMode.OneWay });
            progressText.Inlines!.Add(stateRun);
            progressText.Inlines.Add(" ");

            var percentRun = new Run();
            percentRun.Bind(
                Run.TextProperty,
                new Binding("LatestProgressItem.Progress") { Mode = BindingMode.OneWay }
            );
            progressText.Inlines.Add(percentRun);
            progressText.Inlines.Add(new Run { Text = "%" });

            // Setting MinWidth equal to MaxWidth pins this line at exactly 300 wide. It shows only
            // the State text, for indeterminate progress where no percentage applies.
            var stateText = new TextBlock
            {
                MinWidth = 300,
                MaxWidth = 300,
                Margin = new Thickness(0, 4, 0, 4),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            textPanel.Children.Add(stateText);
            stateText.Bind(Visual.IsVisibleProperty, new Binding("LatestProgressItem.IsIndeterminate"));
            stateText.Bind(
                TextBlock.TextProperty,
                new Binding("LatestProgressItem.State") { Mode = BindingMode.OneWay }
            );

            var showDialogButton = new Button();
            grid.Children.Add(showDialogButton);
            Grid.SetRow(showDialogButton, 0);
            Grid.SetColumn(showDialogButton, 1);
            showDialogButton.Margin = new Thickness(8, 0, 8, 0);
            showDialogButton.Classes.Add("transparent-full");
            // This path has no LatestProgressItem prefix, so the command is looked up on the
            // DataContext directly.
            showDialogButton.Bind(Button.CommandProperty, new Binding("ShowProgressDialog"));
            ToolTip.SetTip(showDialogButton, "Show Progress Dialog");
            showDialogButton.Content = new SymbolIcon { Symbol = Symbol.Open };

            var progressBar = new ProgressBar();
            grid.Children.Add(progressBar);
            Grid.SetRow(progressBar, 1);
            Grid.SetColumn(progressBar, 0);
            // Spanning both columns runs the bar under both the text and the button.
            Grid.SetColumnSpan(progressBar, 2);
            progressBar.Margin = new Thickness(0, 8, 0, 4);
            progressBar.Bind(
                ProgressBar.IsIndeterminateProperty,
                new Binding("LatestProgressItem.IsIndeterminate")
            );
            // Value follows Progress. When IsIndeterminate is true, the bar shows its
            // indeterminate animation instead of this value.
            progressBar.Bind(
                RangeBase.ValueProperty,
                new Binding("LatestProgressItem.Progress") { Mode = BindingMode.OneWay }
            );
            // A change in Value is animated over 150 ms with sine easing, so a jump from 40 to 60
            // slides rather than snapping.
            progressBar.Transitions = new Transitions
            {
                new DoubleTransition
                {
                    Property = RangeBase.ValueProperty,
                    Duration = TimeSpan.FromMilliseconds(150),
                    Easing = new SineEaseInOut()
                }
            };

            // The border is the root of the tree, and the caller receives it typed only as object.
            return border;
        }
    }
}
