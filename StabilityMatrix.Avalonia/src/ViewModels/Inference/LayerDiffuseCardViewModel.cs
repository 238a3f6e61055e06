/*
 * Holds the card's selected layer-diffuse mode and offers every value of LayerDiffuseMode to
 * choose from.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.Comfy;
using StabilityMatrix.Core.Models.Inference;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

[View(typeof(LayerDiffuseCard))]
public partial class LayerDiffuseCardViewModel : LoadableViewModelBase
{
    /// <summary>
    /// Starts at the enum's zero value; a value that is set is not checked against AvailableModes.
    /// </summary>
    [ObservableProperty]
    private LayerDiffuseMode selectedMode;

    /// <summary>
    /// Every mode of the enum, None included.
    /// </summary>
    public IEnumerable<LayerDiffuseMode> AvailableModes { get; } = Enum.GetValues<LayerDiffuseMode>();
}
