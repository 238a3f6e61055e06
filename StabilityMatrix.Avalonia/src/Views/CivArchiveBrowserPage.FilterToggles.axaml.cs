/*
 * Builds the item templates for the page's filter toggles, where each item becomes a ToggleButton
 * labelled by the item's Name with its checked state tied to the item's IsSelected.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using CommunityToolkit.Mvvm.Messaging;
using MessagePipe;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels;

namespace StabilityMatrix.Avalonia.Views;

public partial class CivArchiveBrowserPage : UserControlBase
{
    /// <summary>
    /// Both lambda arguments are ignored, so the button reads the item only through its bindings.
    /// </summary>
    private static readonly FuncDataTemplate<object> TypeFilterToggleTemplate =
        new((_, _) => BuildFilterToggleButton());

    private static readonly FuncDataTemplate<object> BaseModelFilterToggleTemplate =
        new((_, _) => BuildFilterToggleButton());

    /// <summary>
    /// Creates a new button on each call, so no control is shared between items.
    /// </summary>
    private static ToggleButton BuildFilterToggleButton()
    {
        var toggleButton = new ToggleButton();
        toggleButton.Bind(ContentControl.ContentProperty, new Binding("Name"));
        toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
        return toggleButton;
    }
}
