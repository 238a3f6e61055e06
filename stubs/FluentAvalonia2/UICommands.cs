// Stand-in for FluentAvalonia 2's XamlUICommand and StandardUICommand over FluentAvaloniaUI 3's FAXamlUICommand/FAStandardUICommand.
namespace FluentAvalonia.UI.Input;

public class XamlUICommand : FAXamlUICommand;

public class StandardUICommand : FAStandardUICommand;
