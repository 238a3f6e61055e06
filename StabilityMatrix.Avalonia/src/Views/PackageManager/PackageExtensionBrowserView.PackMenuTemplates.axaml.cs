using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Injectio.Attributes;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Core.Attributes;
namespace StabilityMatrix.Avalonia.Views.PackageManager;

[SuppressMessage(
    "ReSharper",
    "PartialTypeWithSinglePart",
    Justification = "Suppress for model type base attribute"
)]
[ManagedService]
[RegisterTransient<PackageExtensionBrowserView>]
public partial class PackageExtensionBrowserView : UserControlBase
{
    /// <summary>
    /// Menu item template that adds the selected extensions to the pack it is bound to.
    /// </summary>
    private FuncDataTemplate<object> AddExtensionsToPackMenuItemTemplate =>
        new((_, _) => BuildPackMenuItem("AddExtensionsToPackCommand"));

    /// <summary>
    /// Menu item template that adds the installed extensions to the pack it is bound to.
    /// </summary>
    private FuncDataTemplate<object> AddInstalledExtensionsToPackMenuItemTemplate =>
        new((_, _) => BuildPackMenuItem("AddInstalledExtensionsToPackCommand"));

    /// <summary>
    /// Template showing the name of a pack.
    /// </summary>
    private static FuncDataTemplate<object> PackNameTemplate =>
        new((_, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding("Name") });

    /// <summary>
    /// Builds one menu entry per pack. The command is looked up by resource key from this control's
    /// resource scope, so a missing key leaves Command null and the entry does nothing.
    /// </summary>
    private MenuItem BuildPackMenuItem(string commandResourceKey)
    {
        // The empty Binding passes the item's own data context, the pack, as the command
        // parameter. The header binds to that pack's Name. Templates create a new item on every
        // call, so no MenuItem is shared between menus.
        return new MenuItem
        {
            Command = this.FindResource(commandResourceKey) as ICommand,
            [!MenuItem.CommandParameterProperty] = new Binding(),
            [!HeaderedSelectingItemsControl.HeaderProperty] = new Binding("Name")
        };
    }
}
