using Avalonia;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The generate bar of an inference tab; the layouts choose whether it shows the current seed and the
/// hires fix buttons.
/// </summary>
public partial class GenerateButtonBar : UserControlBase
{
    public static readonly StyledProperty<bool> ShowCurrentSeedButtonProperty =
        AvaloniaProperty.Register<GenerateButtonBar, bool>(nameof(ShowCurrentSeedButton));

    public static readonly StyledProperty<bool> ShowHiresFixButtonProperty =
        AvaloniaProperty.Register<GenerateButtonBar, bool>(nameof(ShowHiresFixButton));

    public static readonly StyledProperty<double> PillMaxWidthProperty =
        AvaloniaProperty.Register<GenerateButtonBar, double>(nameof(PillMaxWidth), double.PositiveInfinity);

    public bool ShowCurrentSeedButton
    {
        get => GetValue(ShowCurrentSeedButtonProperty);
        set => SetValue(ShowCurrentSeedButtonProperty, value);
    }

    public bool ShowHiresFixButton
    {
        get => GetValue(ShowHiresFixButtonProperty);
        set => SetValue(ShowHiresFixButtonProperty, value);
    }

    public double PillMaxWidth
    {
        get => GetValue(PillMaxWidthProperty);
        set => SetValue(PillMaxWidthProperty, value);
    }

    public GenerateButtonBar() => InitializeComponent();
}
