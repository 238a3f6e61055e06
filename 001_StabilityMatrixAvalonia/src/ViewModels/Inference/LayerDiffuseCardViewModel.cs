using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.DesignData;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Api.Comfy;
using StabilityMatrix.Core.Models.Inference;
using StabilityMatrix.Core.Models.Packages.Extensions;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

[View(typeof(LayerDiffuseCard))]
public partial class LayerDiffuseCardViewModel : LoadableViewModelBase
{
    /// <summary>
    /// Defaults to the enum's zero value until one is chosen from AvailableModes.
    /// </summary>
    [ObservableProperty]
    private LayerDiffuseMode selectedMode;

    /// <summary>
    /// Exposes LayerDiffuseMode.ValidModes directly, so the selectable list only changes if that
    /// set changes.
    /// </summary>
    public IEnumerable<LayerDiffuseMode> AvailableModes { get; } = LayerDiffuseMode.ValidModes;
}
