using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A small badge showing the state of a <see cref="ViewModels.RefreshBadgeViewModel"/> (its DataContext):
/// a ring while the check works, a check mark when it passed, a cross when it failed; clicking runs it again.
/// </summary>
public class RefreshBadge : UserControl
{
    public RefreshBadge()
    {
        var ring = new ProgressRing { IsIndeterminate = true, Width = 20, Height = 20, BorderThickness = new Thickness(3) };
        ring.Bind(IsVisibleProperty, new Binding("IsWorking"));
        var success = new FASymbolIcon { Symbol = FASymbol.Checkmark, FontSize = 20, Foreground = Brushes.LimeGreen };
        success.Bind(IsVisibleProperty, new Binding("IsSuccess"));
        var failed = new FASymbolIcon { Symbol = FASymbol.Dismiss, FontSize = 20, Foreground = Brushes.OrangeRed };
        failed.Bind(IsVisibleProperty, new Binding("IsFailed"));

        var button = new Button
        {
            Margin = new Thickness(4),
            Padding = new Thickness(4),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Content = new Panel { Children = { ring, success, failed } },
        };
        button.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("CurrentToolTip"));
        Content = button;
    }
}
