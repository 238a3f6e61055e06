using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Dialogs;

/// <summary>
/// Shown while a sign-in waits for the user to open its link.
/// </summary>
[View(typeof(OAuthConnectDialog))]
public class OAuthConnectViewModel : ContentDialogViewModelBase
{
    public string? Url { get; set; }

    public string? Description { get; set; }
}
