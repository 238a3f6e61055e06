using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The sampler's settings: steps, CFG, sampler and scheduler, and (as the tab needs) the size and
/// the denoise strength.
/// </summary>
public partial class SamplerCardViewModel(IInferenceClientManager clientManager, ISettingsManager settingsManager) : LoadableViewModelBase
{
    /// <summary>
    /// How much the size boxes step, and the favourite sizes, as the inference settings keep them.
    /// </summary>
    public int DimensionStepChange => settingsManager.Settings.InferenceDimensionStepChange;

    public IReadOnlyList<string> SavedDimensions => settingsManager.Settings.SavedInferenceDimensions;

    /// <summary>
    /// A favourite size ("width x height") chosen from the list sets both boxes.
    /// </summary>
    [property: System.Text.Json.Serialization.JsonIgnore]
    [ObservableProperty]
    private string? selectedDimension;

    partial void OnSelectedDimensionChanged(string? value)
    {
        var parts = value?.Split('x', StringSplitOptions.TrimEntries);
        if (parts is [var w, var h] && int.TryParse(w, out var newWidth) && int.TryParse(h, out var newHeight))
            (Width, Height) = (newWidth, newHeight);
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public IInferenceClientManager ClientManager { get; } = clientManager;

    [ObservableProperty]
    private int steps = 20;

    [ObservableProperty]
    private double cfgScale = 7;

    [ObservableProperty]
    private double denoiseStrength = 1;

    [ObservableProperty]
    private int width = 512;

    [ObservableProperty]
    private int height = 512;

    [ObservableProperty]
    private string? selectedSampler;

    [ObservableProperty]
    private string? selectedScheduler;

    [property: System.Text.Json.Serialization.JsonIgnore]
    [ObservableProperty]
    private bool isDimensionsEnabled = true;

    [property: System.Text.Json.Serialization.JsonIgnore]
    [ObservableProperty]
    private bool isDenoiseStrengthEnabled;

    public string SamplerName => SelectedSampler ?? ClientManager.Samplers.FirstOrDefault() ?? "euler";

    public string SchedulerName => SelectedScheduler ?? ClientManager.Schedulers.FirstOrDefault() ?? "normal";
}
