/*
 * Reorders categories by drag: a press remembers the row under the pointer, and a release over a
 * different row asks the view model to move it there.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.Views.Dialogs;

/// <summary>
/// Behaviour lives in the bound ModelCategoriesDialogViewModel; a category row dragged onto
/// another takes its place.
/// </summary>
public partial class ModelCategoriesDialog : UserControlBase
{
    private ModelCategoryRowViewModel? draggedRow;

    public ModelCategoriesDialog()
    {
        InitializeComponent();
        // Tunnel routing runs these handlers before any child control.
        AddHandler(PointerPressedEvent, (_, e) => draggedRow = RowOf(e.Source), RoutingStrategies.Tunnel);
        AddHandler(
            PointerReleasedEvent,
            (_, e) =>
            {
                // Releasing outside any row, or on the same row, moves nothing, and draggedRow is
                // cleared either way.
                if (draggedRow is { } row && RowOf(this.InputHitTest(e.GetPosition(this))) is { } target && target != row)
                    (DataContext as ModelCategoriesDialogViewModel)?.MoveCategory(row, target);
                draggedRow = null;
            },
            RoutingStrategies.Tunnel
        );
    }

    /// <summary>
    /// Any element inside a row template inherits the row as its DataContext; other elements give
    /// null.
    /// </summary>
    private static ModelCategoryRowViewModel? RowOf(object? element) =>
        (element as StyledElement)?.DataContext as ModelCategoryRowViewModel;
}
