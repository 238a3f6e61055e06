using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The seed; with randomize on, a new one before each generation.
/// </summary>
public partial class SeedCardViewModel : LoadableViewModelBase
{
    [ObservableProperty]
    private long seed;

    [ObservableProperty]
    private bool isRandomizeEnabled = true;

    public void GenerateNewSeed()
    {
        if (IsRandomizeEnabled)
            Seed = Random.Shared.NextInt64(0, uint.MaxValue);
    }
}
