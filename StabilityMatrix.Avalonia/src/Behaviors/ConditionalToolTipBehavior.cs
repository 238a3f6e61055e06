/*
 * Clears the attached control's tooltip when DisableOn is true at the moment the behavior
 * attaches.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;

namespace StabilityMatrix.Avalonia.Behaviors;

public class ConditionalToolTipBehavior : Behavior<Control>
{
    public static readonly StyledProperty<bool> DisableOnProperty =
        AvaloniaProperty.Register<ConditionalToolTipBehavior, bool>(nameof(DisableOn));

    /// <summary>
    /// Condition to remove the tooltip.
    /// </summary>
    public bool DisableOn
    {
        get => GetValue(DisableOnProperty);
        set => SetValue(DisableOnProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();

        // Checked only once, on attach; setting DisableOn afterwards neither clears nor restores
        // the tooltip.
        if (DisableOn)
        {
            ToolTip.SetTip(AssociatedObject, null);
        }
    }
}
