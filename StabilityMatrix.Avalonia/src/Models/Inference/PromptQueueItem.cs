using System.Text.Json.Serialization;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Avalonia.Models.Inference;

public enum PromptQueueItemStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Cancelled,
}

/// <summary>
/// An inference project waiting in the prompt queue, running, or done with its outputs.
/// </summary>
public partial class PromptQueueItem : ObservableObject
{
    public Guid Id { get; init; } = Guid.NewGuid();

    public InferenceProjectType ProjectType { get; init; }

    public InferenceProjectDocument Project { get; init; } = new();

    [ObservableProperty]
    private PromptQueueItemStatus status;

    [ObservableProperty]
    [property: JsonIgnore]
    private double progress;

    [ObservableProperty]
    [property: JsonIgnore]
    private string? progressText;

    [ObservableProperty]
    private string? errorMessage;

    [ObservableProperty]
    private DateTimeOffset? startedAt;

    [ObservableProperty]
    private DateTimeOffset? completedAt;

    [ObservableProperty]
    private List<string> outputImagePaths = [];

    [ObservableProperty]
    [property: JsonIgnore]
    private Bitmap? previewImage;
}
