/*
 * Holds the settings of an IP-Adapter card in the inference view: the chosen adapter model and
 * CLIP vision model, a weight type from a fixed list, a weight, and a start and end point. The
 * image to condition on comes from an injected image-selection card, and the client manager is
 * kept for the view to read. Weight and EndAt start at 1 and StartAt at 0, and nothing in this
 * class bounds them or orders StartAt against EndAt.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.Logging;
using NLog;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models.Api;
using StabilityMatrix.Core.Models.Api.Comfy;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

[View(typeof(IPAdapterCard))]
public partial class IPAdapterCardViewModel : LoadableViewModelBase
{
    public SelectImageCardViewModel SelectImageCardViewModel { get; }
    /// <summary>
    /// The client manager is a service rather than card state, so it is kept out of the card's
    /// saved JSON.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public IInferenceClientManager ClientManager { get; }
    
    [ObservableProperty] private HybridModelFile? selectedModel;
    [ObservableProperty] private HybridModelFile? selectedClipVisionModel;
    /// <summary>
    /// How the adapter's weight is spread over the model's layers, as IPAdapter's nodes name them.
    /// </summary>
    public IReadOnlyList<string> WeightTypes { get; } =
        ["linear", "ease in", "ease out", "ease in-out", "reverse in-out", "weak input", "weak output", "weak middle", "strong middle", "style transfer", "composition"];
    /// <summary>
    /// Starts as null; it is not checked against WeightTypes here, so any string can be set.
    /// </summary>
    [ObservableProperty] private string? selectedWeightType;
    [ObservableProperty] private double weight = 1;
    [ObservableProperty] private double endAt = 1;
    [ObservableProperty] private double startAt;

    /// <summary>
    /// Both dependencies are stored as given and are exposed read-only for the view to bind to.
    /// </summary>
    public IPAdapterCardViewModel(
        IInferenceClientManager clientManager,
        SelectImageCardViewModel selectImageCardViewModel)
    {
        ClientManager = clientManager;
        SelectImageCardViewModel = selectImageCardViewModel;
    }
}
