/*
 * Builds the ComfyUI graph for image to image. The chosen image is uploaded, loaded and encoded to
 * a latent with the checkpoint's VAE. A painted mask, if used, limits that latent. It is then
 * sampled with the prompt, decoded and saved. The constructor sets up the cards and tunes the
 * sampler card for this mode, and the two overrides are the base class's generation hooks.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;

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
        // Dimensions are turned off because the latent comes from the source image and takes its
        // size. Denoise is on at 0.7, so sampling keeps part of the source.
        SamplerCardViewModel.IsDimensionsEnabled = false;
        SamplerCardViewModel.IsDenoiseStrengthEnabled = true;
        SamplerCardViewModel.DenoiseStrength = 0.7;
        SeedCardViewModel = services.GetRequiredService<SeedCardViewModel>();
        SelectImageCardViewModel = services.GetRequiredService<SelectImageCardViewModel>();
        PromptCardViewModel = services.GetRequiredService<PromptCardViewModel>();
        // Only these cards go into the stack; the image and prompt cards are exposed as separate
        // properties.
        StackCardViewModel.Cards.Add(ModelCardViewModel);
        StackCardViewModel.Cards.Add(SamplerCardViewModel);
        StackCardViewModel.Cards.Add(SeedCardViewModel);
        IPAdapterCardViewModel = services.GetRequiredService<IPAdapterCardViewModel>();
        LayerDiffuseCardViewModel = services.GetRequiredService<LayerDiffuseCardViewModel>();
        StackCardViewModel.Cards.Add(IPAdapterCardViewModel);
        StackCardViewModel.Cards.Add(LayerDiffuseCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.ImageToImage;

    public ModelCardViewModel ModelCardViewModel { get; }

    public SamplerCardViewModel SamplerCardViewModel { get; }

    public SeedCardViewModel SeedCardViewModel { get; }

    public IPAdapterCardViewModel IPAdapterCardViewModel { get; }

    public LayerDiffuseCardViewModel LayerDiffuseCardViewModel { get; }

    public SelectImageCardViewModel SelectImageCardViewModel { get; }

    public PromptCardViewModel PromptCardViewModel { get; }

    /// <summary>
    /// A fresh seed is taken before the graph is built, so repeated runs differ.
    /// </summary>
    protected override void OnBeforeGeneration() => SeedCardViewModel.GenerateNewSeed();

    protected override async Task<GenerationParameters> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        // The upload comes first, because LoadImage refers to the name the server returns for it.
        var image = await UploadImageAsync(client, SelectImageCardViewModel, cancellationToken);
        var model = ModelCardViewModel.RequireModelName();
        var checkpoint = await AddModelAsync(graph, client, ModelCardViewModel, cancellationToken);
        var loaded = graph.Add("LoadImage", new JsonObject { ["image"] = image });
        var latent = graph.Add("VAEEncode", new JsonObject { ["pixels"] = ComfyGraph.Link(loaded), ["vae"] = checkpoint.Vae });
        if (SelectImageCardViewModel.MaskEditorViewModel.IsMaskUsed)
        {
            // The mask exists only in the app's paint canvas. It is saved to a uniquely named
            // temporary PNG, uploaded, then deleted. LoadImageMask reads its red channel, and
            // SetLatentNoiseMask confines resampling to the painted area.
            var maskFile = Path.Combine(Path.GetTempPath(), $"mask-{Guid.NewGuid():N}.png");
            SelectImageCardViewModel.MaskEditorViewModel.PaintCanvasViewModel.Save(maskFile, asMask: true);
            string maskName;
            await using (var stream = File.OpenRead(maskFile))
                maskName = await client.UploadImageAsync(stream, Path.GetFileName(maskFile), cancellationToken);
            File.Delete(maskFile);
            var mask = graph.Add("LoadImageMask", new JsonObject { ["image"] = maskName, ["channel"] = "red" });
            latent = graph.Add("SetLatentNoiseMask", new JsonObject { ["samples"] = ComfyGraph.Link(latent), ["mask"] = ComfyGraph.Link(mask) });
        }
        // latent is either the plain encoded image or its masked form, whichever the branch above
        // left.
        var sampled = AddSampler(graph, checkpoint, latent, PromptCardViewModel, SamplerCardViewModel, SeedCardViewModel);
        var decoded = AddDecode(graph, sampled, checkpoint);
        graph.Add("SaveImage", new JsonObject { ["images"] = ComfyGraph.Link(decoded), ["filename_prefix"] = "Inference" });
        // The returned parameters describe the model, prompt, sampler and seed, not the mask or
        // source image.
        return Parameters(model, PromptCardViewModel, SamplerCardViewModel, SeedCardViewModel);
    }
}
