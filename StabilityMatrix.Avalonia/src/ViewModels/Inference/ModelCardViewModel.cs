using System.Collections.ObjectModel;
using System.Text.Json.Nodes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// The loaders of a model that the rest of a graph takes from: the model, its text encoder and its
/// VAE (a checkpoint's three outputs, or a node each); each link is a new input.
/// </summary>
public record ModelNodes(string ModelNode, string ClipNode, string VaeNode, bool IsCheckpoint)
{
    public JsonArray Model => ComfyGraph.Link(ModelNode);

    public JsonArray Clip => ComfyGraph.Link(ClipNode, IsCheckpoint ? 1 : 0);

    public JsonArray Vae => ComfyGraph.Link(VaeNode, IsCheckpoint ? 2 : 0);
}

/// <summary>
/// The checkpoint or diffusion model to generate with, among those the ComfyUI server reports.
/// </summary>
public partial class ModelCardViewModel : LoadableViewModelBase
{
    private readonly IServiceProvider services;

    public ModelCardViewModel(IInferenceClientManager clientManager, IServiceProvider services)
    {
        ClientManager = clientManager;
        this.services = services;
        clientManager.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IInferenceClientManager.Models))
                ListModels();
        };
        ListModels();
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public IInferenceClientManager ClientManager { get; }

    [ObservableProperty]
    private string? selectedModelName;

    /// <summary>
    /// The server's models, and the picked one where the server has not listed it yet. One list that
    /// changes in place: the box clears its choice when handed another list or a choice not in it.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public ObservableCollection<string> Models { get; } = [];

    partial void OnSelectedModelNameChanging(string? value)
    {
        if (value is not null && !Models.Contains(value))
            Models.Add(value);
    }

    private void ListModels()
    {
        foreach (var name in Models.Except(ClientManager.Models).Where(n => n != SelectedModelName).ToList())
            Models.Remove(name);
        foreach (var name in ClientManager.Models.Except(Models).ToList())
            Models.Add(name);
    }

    /// <summary>
    /// The chosen model, else the server's first.
    /// </summary>
    public string RequireModelName() =>
        SelectedModelName ?? ClientManager.Models.FirstOrDefault() ?? throw new InvalidOperationException("The server has no models");

    /// <summary>
    /// Adds the loaders of the model: a checkpoint's own, or for a diffusion model the loaders of
    /// the model, the text encoders and the VAE that its workflow profile names.
    /// </summary>
    public async Task<ModelNodes> AddLoadersAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken)
    {
        var name = RequireModelName();
        if (!(await client.GetNodeOptionNamesAsync("UNETLoader", "unet_name", cancellationToken)).Contains(name))
        {
            var checkpoint = graph.Add("CheckpointLoaderSimple", new JsonObject { ["ckpt_name"] = name });
            return new ModelNodes(checkpoint, checkpoint, checkpoint, IsCheckpoint: true);
        }

        var local = services.GetRequiredService<IModelIndexService>().FindByFolderType(SharedFolderType.DiffusionModels)
            .FirstOrDefault(f => f.RelativePath.EndsWith("/" + name));
        var model = new HybridModelFile { RelativePath = name, Local = local };
        var profile = InferenceWorkflowProfile.Detect(model, isUnetModel: true);
        var encoderFiles = await client.GetNodeOptionNamesAsync("CLIPLoader", "clip_name", cancellationToken);
        var vaeFiles = await client.GetNodeOptionNamesAsync("VAELoader", "vae_name", cancellationToken);
        string Find(InferenceCompanion companion, IReadOnlyList<string> files) =>
            files.FirstOrDefault(f => companion.Matches(Path.GetFileName(f)))
            ?? throw new InvalidOperationException($"{name} needs the {companion.DisplayName}: pick the model again to download it");

        var encoders = profile.GetEncoderCompanions(model).Select(c => Find(c, encoderFiles)).ToList();
        if (encoders.Count == 0 || profile.VaeCompanion is not { } vaeCompanion)
            throw new InvalidOperationException($"No workflow profile names the text encoders and VAE of {name}");
        var clipInputs = new JsonObject { ["type"] = profile.ClipType };
        for (var i = 0; i < encoders.Count; i++)
            clipInputs[encoders.Count == 1 ? "clip_name" : $"clip_name{i + 1}"] = encoders[i];
        var clipLoader = encoders.Count switch { 1 => "CLIPLoader", 2 => "DualCLIPLoader", 3 => "TripleCLIPLoader", _ => "QuadrupleCLIPLoader" };
        var unet = graph.Add("UNETLoader", new JsonObject { ["unet_name"] = name, ["weight_dtype"] = "default" });
        var clip = graph.Add(clipLoader, clipInputs);
        var vae = graph.Add("VAELoader", new JsonObject { ["vae_name"] = Find(vaeCompanion, vaeFiles) });
        return new ModelNodes(unet, clip, vae, IsCheckpoint: false);
    }

    /// <summary>
    /// Picks one of the local models through the model picker, then offers the companion files its
    /// workflow needs that are missing.
    /// </summary>
    [RelayCommand]
    private async Task PickModel()
    {
        var picker = services.GetRequiredService<ModelPickerDialogViewModel>();
        if (await picker.GetDialog().ShowAsync(App.MainWindow) != FAContentDialogResult.Primary || picker.SelectedModel is not { } model)
            return;
        SelectedModelName = model.RelativePath;
        await DownloadMissingModelsViewModel.OfferMissingAsync(services, model);
    }
}
