/*
 * Builds resources for the extension browser view: a file URI converter, add and delete UI
 * commands, and an item template for selectable extensions. Both command factories go through one
 * helper that binds the command to a path on the view's DataContext, turns an icon name into an
 * icon source, and sets the label. The template factory wraps a caller-supplied builder.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using NLog;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Converters;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.PackageManager;
using StabilityMatrix.Core.Models.Packages.Extensions;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

public partial class PackageExtensionBrowserView : UserControlBase
{
    private static FileUriConverter CreateFileUriConverter() => new();

    /// <summary>
    /// The path is appended to "DataContext.", so passing "Foo" binds the command to
    /// DataContext.Foo.
    /// </summary>
    private StandardUICommand CreateAddCommand(string commandPath) =>
        CreateUICommand(commandPath, "Add", "Add");

    private StandardUICommand CreateDeleteCommand(string commandPath) =>
        CreateUICommand(commandPath, "Delete", "Delete");

    private StandardUICommand CreateUICommand(string commandPath, string icon, string label)
    {
        var command = new StandardUICommand();
        // The command is a resource, outside the visual tree, so it binds the path on this view's
        // DataContext; a wrong path fails silently rather than at compile time.
        command.Bind(XamlUICommand.CommandProperty, new Binding("DataContext." + commandPath) { Source = this });
        // The icon name string, such as "Add", is converted by IconSourceConverter with no
        // type-descriptor context.
        command.IconSource = (FAIconSource)
            new IconSourceConverter().ConvertFrom(null!, CultureInfo.InvariantCulture, icon)!;
        command.Label = label;
        return command;
    }

    /// <summary>
    /// The template ignores the name scope argument and calls buildItem once for each item it
    /// renders.
    /// </summary>
    private static FuncDataTemplate<SelectableItem<PackageExtension>> CreateExtensionItemTemplate(
        Func<SelectableItem<PackageExtension>, Control> buildItem
    ) => new((item, _) => buildItem(item));
}
