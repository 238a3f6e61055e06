/*
 * Builds the ComfyUI graph for image to video. The uploaded image feeds SVD_img2vid_Conditioning
 * together with the checkpoint's VAE, the sampler card's size and the frame count. The sampled
 * frames are decoded and written as one animated PNG at the chosen frame rate. Unlike image to
 * image, the sampler card keeps its dimensions here, since they set the frame size.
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
/// Image to video: frames conditioned on the source image, sampled with the prompt, saved as an
/// animated image.
/// </summary>
[View(typeof(InferenceImageToVideoView))]
public class InferenceImageToVideoViewModel : InferenceGenerationViewModelBase
{
    public InferenceImageToVideoViewModel(IServiceProvider services)
        : base(services)
    {
        ModelCardViewModel = services.GetRequiredService<ModelCardViewModel>();
        SamplerCardViewModel = services.GetRequiredService<SamplerCardViewModel>();
        SeedCardViewModel = services.GetRequiredService<SeedCardViewModel>();
        VideoOutputSettingsCardViewModel = services.GetRequiredService<VideoOutputSettingsCardViewModel>();
        SelectImageCardViewModel = services.GetRequiredService<SelectImageCardViewModel>();
        PromptCardViewModel = services.GetRequiredService<PromptCardViewModel>();
        StackCardViewModel.Cards.Add(ModelCardViewModel);
        StackCardViewModel.Cards.Add(SamplerCardViewModel);
        StackCardViewModel.Cards.Add(SeedCardViewModel);
        // The video output card is stacked last, after the model, sampler and seed cards.
        StackCardViewModel.Cards.Add(VideoOutputSettingsCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.ImageToVideo;

    public ModelCardViewModel ModelCardViewModel { get; }

    public SamplerCardViewModel SamplerCardViewModel { get; }

    public SeedCardViewModel SeedCardViewModel { get; }

    public VideoOutputSettingsCardViewModel VideoOutputSettingsCardViewModel { get; }

    public SelectImageCardViewModel SelectImageCardViewModel { get; }

    public PromptCardViewModel PromptCardViewModel { get; }

    /// <summary>
    /// A fresh seed is taken before the graph is built, so repeated runs differ.
    /// </summary>
    protected override void OnBeforeGeneration() => SeedCardViewModel.GenerateNewSeed();

    protected override async Task<GenerationParameters> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        var image = await UploadImageAsync(client, SelectImageCardViewModel, cancellationToken);
        var model = ModelCardViewModel.RequireModelName();
        var sampler = SamplerCardViewModel;
        var checkpoint = await AddModelAsync(graph, client, ModelCardViewModel, cancellationToken);
        var loaded = graph.Add("LoadImage", new JsonObject { ["image"] = image });
        // Width and height come from the sampler card, so the frames take that size rather than
        // the source image's. video_frames sets how many frames are conditioned.
        var conditioning = graph.Add(
            "SVD_img2vid_Conditioning",
            new JsonObject
            {
                ["init_image"] = ComfyGraph.Link(loaded),
                ["vae"] = checkpoint.Vae,
                ["width"] = sampler.Width,
                ["height"] = sampler.Height,
                ["video_frames"] = VideoOutputSettingsCardViewModel.Frames,
            }
        );
        // latentOutput: 2 takes the latent from output index 2 of the conditioning node instead of
        // a separate empty latent, so the sampler works on the frame batch that node made.
        var sampled = AddSampler(graph, checkpoint, conditioning, PromptCardViewModel, sampler, SeedCardViewModel, latentOutput: 2);
        var decoded = AddDecode(graph, sampled, checkpoint);
        // All decoded frames go into a single file, and fps sets its playback rate.
        graph.Add(
            "SaveAnimatedPNG",
            new JsonObject { ["images"] = ComfyGraph.Link(decoded), ["filename_prefix"] = "Video", ["fps"] = VideoOutputSettingsCardViewModel.Fps }
        );
        // The frame count and frame rate are not part of the returned parameters.
        return Parameters(model, PromptCardViewModel, sampler, SeedCardViewModel);
    }
}
