using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The program's progress ring: FluentAvalonia's, with its theme.
/// </summary>
public class ProgressRing : FAProgressRing
{
    protected override Type StyleKeyOverride => typeof(FAProgressRing);
}
