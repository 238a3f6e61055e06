/*
 * Builds a ComfyUI graph for text-to-video. An empty latent batch with one image per frame is
 * sampled with the prompt and seed, decoded, and saved as an animated PNG at the chosen frame
 * rate. The constructor resolves the cards from the service provider and stacks them for the view.
 * OnBeforeGeneration updates the seed before BuildPromptAsync reads it. BuildPromptAsync takes
 * every generation setting from the card view models rather than from fields of its own.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Inference.Video;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Text to video: a batch of latent frames sampled with the prompt, saved as an animated image.
/// </summary>
[View(typeof(InferenceTextToVideoView))]
public class InferenceTextToVideoViewModel : InferenceGenerationViewModelBase
{
    /// <summary>
    /// The order of the Cards.Add calls is the order the cards appear in the column: model,
    /// sampler, seed, IP adapter, layer diffuse, then video output.
    /// </summary>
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
        IPAdapterCardViewModel = services.GetRequiredService<IPAdapterCardViewModel>();
        LayerDiffuseCardViewModel = services.GetRequiredService<LayerDiffuseCardViewModel>();
        StackCardViewModel.Cards.Add(IPAdapterCardViewModel);
        StackCardViewModel.Cards.Add(LayerDiffuseCardViewModel);
        StackCardViewModel.Cards.Add(VideoOutputSettingsCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.TextToVideo;

    public ModelCardViewModel ModelCardViewModel { get; }

    public SamplerCardViewModel SamplerCardViewModel { get; }

    public SeedCardViewModel SeedCardViewModel { get; }

    public IPAdapterCardViewModel IPAdapterCardViewModel { get; }

    public LayerDiffuseCardViewModel LayerDiffuseCardViewModel { get; }

    public VideoOutputSettingsCardViewModel VideoOutputSettingsCardViewModel { get; }

    public PromptCardViewModel PromptCardViewModel { get; }

    /// <summary>
    /// Randomizes the seed only when the seed card's randomize switch is on, so a fixed seed
    /// repeats the same frames.
    /// </summary>
    protected override void OnBeforeGeneration() => SeedCardViewModel.GenerateNewSeed();

    protected override async Task<GenerationParameters> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        // Throws when nothing is selected and the server lists no models, so the graph is never
        // built without a model.
        var model = ModelCardViewModel.RequireModelName();
        var sampler = SamplerCardViewModel;
        var checkpoint = await AddModelAsync(graph, client, ModelCardViewModel, cancellationToken);
        // The frames are the batch: Frames 14 at 512x512 gives fourteen 512x512 latents, and at
        // Fps 8 they play for 14 / 8 = 1.75 seconds.
        var latent = graph.Add(
            "EmptyLatentImage",
            new JsonObject { ["width"] = sampler.Width, ["height"] = sampler.Height, ["batch_size"] = VideoOutputSettingsCardViewModel.Frames }
        );
        var sampled = AddSampler(graph, checkpoint, latent, PromptCardViewModel, sampler, SeedCardViewModel);
        // Decodes with the same checkpoint's VAE, turning the sampled latents back into images for
        // the save node.
        var decoded = AddDecode(graph, sampled, checkpoint);
        graph.Add(
            "SaveAnimatedPNG",
            new JsonObject { ["images"] = ComfyGraph.Link(decoded), ["filename_prefix"] = "Video", ["fps"] = VideoOutputSettingsCardViewModel.Fps }
        );
        // Returns the settings that went into the graph, taken from the same cards the graph was
        // built from.
        return Parameters(model, PromptCardViewModel, sampler, SeedCardViewModel);
    }
}
