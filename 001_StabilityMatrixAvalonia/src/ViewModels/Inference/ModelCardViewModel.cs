using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The checkpoint to generate with, among those the ComfyUI server reports.
/// </summary>
public partial class ModelCardViewModel(IInferenceClientManager clientManager) : LoadableViewModelBase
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
}
