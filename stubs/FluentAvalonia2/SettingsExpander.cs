// Stand-in for FluentAvalonia 2's SettingsExpander and SettingsExpanderItem over FluentAvaloniaUI 3's FASettingsExpander/FASettingsExpanderItem.
namespace FluentAvalonia.UI.Controls;

public class SettingsExpander : FASettingsExpander
{
    protected override Type StyleKeyOverride => typeof(FASettingsExpander);
}

public class SettingsExpanderItem : FASettingsExpanderItem
{
    protected override Type StyleKeyOverride => typeof(FASettingsExpanderItem);
}
