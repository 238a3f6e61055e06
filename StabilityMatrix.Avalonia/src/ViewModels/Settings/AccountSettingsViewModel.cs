using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.Settings;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Settings;

/// <summary>
/// The program's account: Connect signs in through the account server (a dialog shows the link
/// to open and waits), Disconnect forgets it.
/// </summary>
[View(typeof(AccountSettingsPage))]
public partial class AccountSettingsViewModel(IAccountsService accountsService, IServiceProvider services)
    : PageViewModelBase
{
    public override string Title => "Account";

    public override FAIconSource IconSource => new FASymbolIconSource { Symbol = FASymbol.Contact };

    public string? AccountName => accountsService.AccountName;

    public bool IsConnected => AccountName is not null;

    [ObservableProperty]
    private string? errorText;

    [RelayCommand]
    private async Task Connect()
    {
        ErrorText = null;
        // Cancelled when the dialog closes before sign-in finishes, so ConnectAsync stops waiting
        // for a sign-in nobody is watching.
        using var cancel = new CancellationTokenSource();
        try
        {
            var signIn = await accountsService.StartSignInAsync();
            var viewModel = services.GetRequiredService<OAuthConnectViewModel>();
            viewModel.Url = signIn.VerificationUrl.ToString();
            viewModel.Description = "Open the link to sign in. This closes once you are signed in.";
            var dialog = viewModel.GetDialog();
            dialog.Title = "Connect account";
            dialog.CloseButtonText = Resources.Action_Cancel;

            var shown = dialog.ShowAsync(App.MainWindow);
            var connect = accountsService.ConnectAsync(signIn, cancel.Token);
            // If sign-in finishes first, the dialog is closed for the user. If the user closes the
            // dialog first, the pending connect is cancelled.
            if (await Task.WhenAny(shown, connect) == connect)
                dialog.Hide(FAContentDialogResult.Primary);
            else
                await cancel.CancelAsync();
            // Both tasks are awaited so the dialog has closed and any failure of the connect
            // reaches the handlers below. A cancelled connect ends as OperationCanceledException
            // and shows no error.
            await shown;
            await connect;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException)
        {
            ErrorText = $"Could not connect: {ex.Message}";
        }
        // AccountName is read straight from the service and raises no change of its own. It is
        // announced here after success and failure alike.
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(IsConnected));
    }

    [RelayCommand]
    private void Disconnect()
    {
        accountsService.Disconnect();
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(IsConnected));
    }
}
