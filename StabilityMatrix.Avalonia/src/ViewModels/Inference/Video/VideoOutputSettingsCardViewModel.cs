using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.ViewModels.Base;

namespace StabilityMatrix.Avalonia.ViewModels.Inference.Video;

/// <summary>
/// How many frames the video has and how fast it plays.
/// </summary>
public partial class VideoOutputSettingsCardViewModel : LoadableViewModelBase
{
    [ObservableProperty]
    private int frames = 14;

    [ObservableProperty]
    private int fps = 8;
}
