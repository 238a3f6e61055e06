/*
 * Builds the ComfyUI graph for upscaling. The uploaded source image is either scaled by a plain
 * method through ImageScaleBy or passed through an upscaler model loaded on the server, then
 * saved. No checkpoint, sampler or seed is involved, so only the upscaler card is stacked.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Inference;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// Upscale: the source image through an upscaler model of the server, or scaled by a plain method.
/// </summary>
[View(typeof(InferenceImageUpscaleView))]
public class InferenceImageUpscaleViewModel : InferenceGenerationViewModelBase
{
    public InferenceImageUpscaleViewModel(IServiceProvider services)
        : base(services)
    {
        UpscalerCardViewModel = services.GetRequiredService<UpscalerCardViewModel>();
        SelectImageCardViewModel = services.GetRequiredService<SelectImageCardViewModel>();
        StackCardViewModel.Cards.Add(UpscalerCardViewModel);
    }

    public override InferenceProjectType ProjectType => InferenceProjectType.Upscale;

    public UpscalerCardViewModel UpscalerCardViewModel { get; }

    public SelectImageCardViewModel SelectImageCardViewModel { get; }

    protected override async Task<GenerationParameters> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        var image = await UploadImageAsync(client, SelectImageCardViewModel, cancellationToken);
        // With nothing chosen, the first upscaler the client manager lists is used. An empty list
        // throws InvalidOperationException before any graph node is added.
        var upscaler =
            UpscalerCardViewModel.SelectedUpscaler
            ?? ClientManager.Upscalers.FirstOrDefault()
            ?? throw new InvalidOperationException("The server has no upscalers");
        var loaded = graph.Add("LoadImage", new JsonObject { ["image"] = image });
        string upscaled;
        // Plain methods share one list with model names and are marked by ScaleMethodPrefix.
        // Stripping the prefix leaves the method name, e.g. the prefix plus "bicubic" gives
        // "bicubic", and the image is multiplied by the card's Scale.
        if (upscaler.StartsWith(InferenceClientManager.ScaleMethodPrefix))
        {
            var method = upscaler[InferenceClientManager.ScaleMethodPrefix.Length..];
            upscaled = graph.Add(
                "ImageScaleBy",
                new JsonObject { ["image"] = ComfyGraph.Link(loaded), ["upscale_method"] = method, ["scale_by"] = UpscalerCardViewModel.Scale }
            );
        }
        else
        {
            // Otherwise the name is an upscaler model file on the server, applied at that model's
            // own factor, so Scale is unused in this branch.
            var model = graph.Add("UpscaleModelLoader", new JsonObject { ["model_name"] = upscaler });
            upscaled = graph.Add(
                "ImageUpscaleWithModel",
                new JsonObject { ["upscale_model"] = ComfyGraph.Link(model), ["image"] = ComfyGraph.Link(loaded) }
            );
        }
        graph.Add("SaveImage", new JsonObject { ["images"] = ComfyGraph.Link(upscaled), ["filename_prefix"] = "Upscale" });
        // Only the upscaler's name is recorded, standing in the model name field.
        return new GenerationParameters { ModelName = upscaler };
    }
}
