/*
 * When the user confirms, deletes each listed path that still exists, either into the recycle bin
 * or permanently. Once all are done, the dialog closes with the primary result. Recycle bin
 * availability and the opt-out checkbox decide the mode, and the button text and the
 * cannot-be-undone notice follow that mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Native;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Asks before deleting the listed files, and deletes them: to the recycle bin where there is one,
/// unless the user opts out. A failed delete keeps the dialog open with the error.
/// </summary>
[View(typeof(ConfirmDeleteDialog))]
public partial class ConfirmDeleteDialogViewModel : ContentDialogViewModelBase
{
    public string Title { get; set; } = "Delete?";

    public string? Content { get; set; }

    public string FileListTitle { get; set; } = "These files will be deleted:";

    public IReadOnlyList<string> PathsToDelete { get; set; } = [];

    [ObservableProperty]
    private string? exceptionMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowActionCannotBeUndoneNotice), nameof(ConfirmDeleteButtonText))]
    private bool isRecycleBinOptOutChecked;

    public bool IsRecycleBinAvailable => NativeFileOperations.IsRecycleBinAvailable;

    /// <summary>
    /// The opt-out counts only where a recycle bin exists; without one, deletion is always
    /// permanent.
    /// </summary>
    private bool UseRecycleBin => IsRecycleBinAvailable && !IsRecycleBinOptOutChecked;

    public bool ShowActionCannotBeUndoneNotice => !UseRecycleBin;

    public string ConfirmDeleteButtonText => UseRecycleBin ? "Move to Recycle Bin" : "Delete";

    [RelayCommand]
    private void ConfirmDelete()
    {
        try
        {
            // Paths that no longer exist are skipped without error.
            foreach (var path in PathsToDelete.Where(File.Exists))
            {
                if (UseRecycleBin)
                    NativeFileOperations.MoveFileToRecycleBin(path);
                else
                    File.Delete(path);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The loop stops at the first failing file; files handled before it stay deleted, and
            // the dialog stays open showing the message.
            ExceptionMessage = e.Message;
            return;
        }
        CloseDialog(FAContentDialogResult.Primary);
    }
}
