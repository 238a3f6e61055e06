using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class ModelPickerDialog
{
    /// <summary>
    /// The list row that ModelPickerDialog.axaml describes.
    /// </summary>
    private static readonly IDataTemplate ListItemTemplate = (IDataTemplate)
        ((ResourceDictionary)AvaloniaXamlLoader.Load(new Uri("avares://StabilityMatrix.Avalonia/Views/Dialogs/ModelPickerDialog.axaml")))["ModelListItem"]!;

    private Control CreateModelListItem() => ListItemTemplate.Build(null)!;

    /// <summary>
    /// Enter chooses the selected model and Ctrl+F goes to the search box, as the footer's tip says
    /// (Esc closes the dialog by itself). Taken before the list, which keeps Enter for itself.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        RemoveHandler(KeyDownEvent, OnPreviewKeyDown);
        AddHandler(KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
    }

    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.F && e.KeyModifiers.HasFlag(KeyModifiers.Control))
            e.Handled = SearchBox.Focus();
        else if (e.Key == Key.Enter && DataContext is ModelPickerDialogViewModel { SelectedModel: { } model } picker)
        {
            picker.ConfirmModelCommand.Execute(model);
            e.Handled = true;
        }
    }
}
