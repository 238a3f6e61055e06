using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Inference;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Image to image: the source image, encoded, sampled again with the prompt by the denoise strength.
/// </summary>
[View(typeof(InferenceImageToImageView))]
public class InferenceImageToImageViewModel : InferenceGenerationViewModelBase
{
    public InferenceImageToImageViewModel(IServiceProvider services)
        : base(services)
    {
        ModelCardViewModel = services.GetRequiredService<ModelCardViewModel>();
        SamplerCardViewModel = services.GetRequiredService<SamplerCardViewModel>();
        SamplerCardViewModel.IsDimensionsEnabled = false;
        SamplerCardViewModel.IsDenoiseStrengthEnabled = true;
        SamplerCardViewModel.DenoiseStrength = 0.7;
        SeedCardViewModel = services.GetRequiredService<SeedCardViewModel>();
        SelectImageCardViewModel = services.GetRequiredService<SelectImageCardViewModel>();
        PromptCardViewModel = services.GetRequiredService<PromptCardViewModel>();
        StackCardViewModel.Cards.Add(ModelCardViewModel);
        StackCardViewModel.Cards.Add(SamplerCardViewModel);
        StackCardViewModel.Cards.Add(SeedCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.ImageToImage;

    public ModelCardViewModel ModelCardViewModel { get; }

    public SamplerCardViewModel SamplerCardViewModel { get; }

    public SeedCardViewModel SeedCardViewModel { get; }

    public SelectImageCardViewModel SelectImageCardViewModel { get; }

    public PromptCardViewModel PromptCardViewModel { get; }

    protected override void OnBeforeGeneration() => SeedCardViewModel.GenerateNewSeed();

    protected override async Task<GenerationInfo> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        var image = await UploadImageAsync(client, SelectImageCardViewModel, cancellationToken);
        var model = ModelCardViewModel.RequireModelName();
        var checkpoint = graph.Add("CheckpointLoaderSimple", new JsonObject { ["ckpt_name"] = model });
        var loaded = graph.Add("LoadImage", new JsonObject { ["image"] = image });
        var latent = graph.Add("VAEEncode", new JsonObject { ["pixels"] = ComfyGraph.Link(loaded), ["vae"] = ComfyGraph.Link(checkpoint, 2) });
        var sampled = AddSampler(graph, checkpoint, latent, PromptCardViewModel, SamplerCardViewModel, SeedCardViewModel);
        var decoded = graph.Add("VAEDecode", new JsonObject { ["samples"] = ComfyGraph.Link(sampled), ["vae"] = ComfyGraph.Link(checkpoint, 2) });
        graph.Add("SaveImage", new JsonObject { ["images"] = ComfyGraph.Link(decoded), ["filename_prefix"] = "Inference" });
        return new GenerationInfo(model, SeedCardViewModel.Seed, SamplerCardViewModel.Width, SamplerCardViewModel.Height);
    }
}
