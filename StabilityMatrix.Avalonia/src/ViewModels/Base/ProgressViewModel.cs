using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

/// <summary>
/// The progress of a running job as a bar and a line of text.
/// </summary>
public partial class ProgressViewModel : ObservableObject
{
    [ObservableProperty]
    private double value;

    [ObservableProperty]
    private double maximum = 100;

    [ObservableProperty]
    private bool isIndeterminate;

    [ObservableProperty]
    private bool isProgressVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTextVisible))]
    private string? text;

    public bool IsTextVisible => !string.IsNullOrEmpty(Text);

    public void ClearProgress()
    {
        Value = 0;
        Maximum = 100;
        Text = null;
        IsIndeterminate = false;
        IsProgressVisible = false;
    }
}
