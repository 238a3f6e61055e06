// Stand-in for FluentAvalonia 2's NumberBox over FluentAvaloniaUI 3's FANumberBox.
namespace FluentAvalonia.UI.Controls;

public class NumberBox : FANumberBox
{
    protected override Type StyleKeyOverride => typeof(FANumberBox);
}
