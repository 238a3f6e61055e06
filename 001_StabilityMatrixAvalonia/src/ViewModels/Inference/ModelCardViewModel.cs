using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The checkpoint to generate with, among those the ComfyUI server reports.
/// </summary>
public partial class ModelCardViewModel(IInferenceClientManager clientManager, IServiceProvider services) : LoadableViewModelBase
{
    [System.Text.Json.Serialization.JsonIgnore]
    public IInferenceClientManager ClientManager { get; } = clientManager;

    [ObservableProperty]
    private string? selectedModelName;

    /// <summary>
    /// The chosen model, else the server's first.
    /// </summary>
    public string RequireModelName() =>
        SelectedModelName ?? ClientManager.Models.FirstOrDefault() ?? throw new InvalidOperationException("The server has no models");

    /// <summary>
    /// Picks one of the local models through the model picker, then offers the companion files its
    /// workflow needs that are missing.
    /// </summary>
    [RelayCommand]
    private async Task PickModel()
    {
        var picker = services.GetRequiredService<ModelPickerDialogViewModel>();
        if (await picker.GetDialog().ShowAsync(App.MainWindow) != FAContentDialogResult.Primary || picker.SelectedModel is not { } model)
            return;
        SelectedModelName = model.RelativePath;
        await DownloadMissingModelsViewModel.OfferMissingAsync(services, model);
    }
}
