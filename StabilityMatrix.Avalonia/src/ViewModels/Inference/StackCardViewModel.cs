using System.Collections.ObjectModel;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// A column of cards (model, sampler, seed ...) shown one under the other; each tab saves its
/// cards' state under its own properties.
/// </summary>
[View(typeof(StackCard))]
public class StackCardViewModel : ViewModelBase
{
    public ObservableCollection<ViewModelBase> Cards { get; } = [];
}
