using FluentAvalonia.UI.Controls;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

/// <summary>
/// Base of the dialogs' view models: the dialog's own buttons bind OnPrimaryButtonClick and
/// OnCloseButtonClick, which close the dialog that GetDialog made with that result.
/// </summary>
public abstract class ContentDialogViewModelBase : ViewModelBase
{
    public event EventHandler<FAContentDialogResult>? CloseDialogRequested;

    public virtual void OnPrimaryButtonClick() => CloseDialog(FAContentDialogResult.Primary);

    public virtual void OnCloseButtonClick() => CloseDialog(FAContentDialogResult.None);

    protected void CloseDialog(FAContentDialogResult result) => CloseDialogRequested?.Invoke(this, result);

    /// <summary>
    /// A dialog that shows this view model's view and closes when the view model asks.
    /// </summary>
    public virtual FAContentDialog GetDialog()
    {
        var dialog = new FAContentDialog { Content = ViewLocator.GetView(this) };
        CloseDialogRequested += (_, result) => dialog.Hide(result);
        return dialog;
    }
}
