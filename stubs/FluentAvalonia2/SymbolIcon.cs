// Stand-in for FluentAvalonia 2's SymbolIcon and SymbolIconSource over FluentAvaloniaUI 3's FASymbolIcon/FASymbolIconSource.
namespace FluentAvalonia.UI.Controls;

public class SymbolIcon : FASymbolIcon
{
    protected override Type StyleKeyOverride => typeof(FASymbolIcon);

    public new Symbol Symbol
    {
        get => (Symbol)base.Symbol;
        set => base.Symbol = (FASymbol)value;
    }
}

public class SymbolIconSource : FASymbolIconSource
{
    public new Symbol Symbol
    {
        get => (Symbol)base.Symbol;
        set => base.Symbol = (FASymbol)value;
    }
}
