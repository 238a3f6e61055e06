using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The upscaler (a model the server has, or a plain scale method) and the scale for plain methods.
/// </summary>
public partial class UpscalerCardViewModel(IInferenceClientManager clientManager) : LoadableViewModelBase
{
    [System.Text.Json.Serialization.JsonIgnore]
    public IInferenceClientManager ClientManager { get; } = clientManager;

    [ObservableProperty]
    private string? selectedUpscaler;

    [ObservableProperty]
    private double scale = 2;
}
