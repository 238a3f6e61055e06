using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Inference.Video;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Inference;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Text to video: a batch of latent frames sampled with the prompt, saved as an animated image.
/// </summary>
[View(typeof(InferenceTextToVideoView))]
public class InferenceTextToVideoViewModel : InferenceGenerationViewModelBase
{
    public InferenceTextToVideoViewModel(IServiceProvider services)
        : base(services)
    {
        ModelCardViewModel = services.GetRequiredService<ModelCardViewModel>();
        SamplerCardViewModel = services.GetRequiredService<SamplerCardViewModel>();
        SeedCardViewModel = services.GetRequiredService<SeedCardViewModel>();
        VideoOutputSettingsCardViewModel = services.GetRequiredService<VideoOutputSettingsCardViewModel>();
        PromptCardViewModel = services.GetRequiredService<PromptCardViewModel>();
        StackCardViewModel.Cards.Add(ModelCardViewModel);
        StackCardViewModel.Cards.Add(SamplerCardViewModel);
        StackCardViewModel.Cards.Add(SeedCardViewModel);
        StackCardViewModel.Cards.Add(VideoOutputSettingsCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.TextToVideo;

    public ModelCardViewModel ModelCardViewModel { get; }

    public SamplerCardViewModel SamplerCardViewModel { get; }

    public SeedCardViewModel SeedCardViewModel { get; }

    public VideoOutputSettingsCardViewModel VideoOutputSettingsCardViewModel { get; }

    public PromptCardViewModel PromptCardViewModel { get; }

    protected override void OnBeforeGeneration() => SeedCardViewModel.GenerateNewSeed();

    protected override Task<GenerationInfo> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        var model = ModelCardViewModel.RequireModelName();
        var sampler = SamplerCardViewModel;
        var checkpoint = graph.Add("CheckpointLoaderSimple", new JsonObject { ["ckpt_name"] = model });
        var latent = graph.Add(
            "EmptyLatentImage",
            new JsonObject { ["width"] = sampler.Width, ["height"] = sampler.Height, ["batch_size"] = VideoOutputSettingsCardViewModel.Frames }
        );
        var sampled = AddSampler(graph, checkpoint, latent, PromptCardViewModel, sampler, SeedCardViewModel);
        var decoded = graph.Add("VAEDecode", new JsonObject { ["samples"] = ComfyGraph.Link(sampled), ["vae"] = ComfyGraph.Link(checkpoint, 2) });
        graph.Add(
            "SaveAnimatedPNG",
            new JsonObject { ["images"] = ComfyGraph.Link(decoded), ["filename_prefix"] = "Video", ["fps"] = VideoOutputSettingsCardViewModel.Fps }
        );
        return Task.FromResult(new GenerationInfo(model, SeedCardViewModel.Seed, sampler.Width, sampler.Height));
    }
}
