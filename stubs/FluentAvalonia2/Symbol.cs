// Stand-in for FluentAvalonia 2's Symbol over FluentAvaloniaUI 3's FASymbol: same names and values (OpenInNewWindow, absent in FA3, is its NewWindow).
namespace FluentAvalonia.UI.Controls;

public enum Symbol
{
    Add = FASymbol.Add,
    Cancel = FASymbol.Cancel,
    Checkmark = FASymbol.Checkmark,
    ChevronDown = FASymbol.ChevronDown,
    ChevronRight = FASymbol.ChevronRight,
    Clear = FASymbol.Clear,
    ClearFormatting = FASymbol.ClearFormatting,
    ClearSelection = FASymbol.ClearSelection,
    Copy = FASymbol.Copy,
    Delete = FASymbol.Delete,
    Dismiss = FASymbol.Dismiss,
    Document = FASymbol.Document,
    Download = FASymbol.Download,
    Filter = FASymbol.Filter,
    Find = FASymbol.Find,
    Folder = FASymbol.Folder,
    Keyboard = FASymbol.Keyboard,
    Link = FASymbol.Link,
    List = FASymbol.List,
    MoreVertical = FASymbol.MoreVertical,
    Open = FASymbol.Open,
    OpenFolder = FASymbol.OpenFolder,
    OpenInNewWindow = FASymbol.NewWindow,
    Refresh = FASymbol.Refresh,
    SelectAll = FASymbol.SelectAll,
    Settings = FASymbol.Settings,
}
