using System.Buffers.Binary;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Avalonia.Collections;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.FileInterfaces;
using StabilityMatrix.Core.Models.Inference;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Base;

/// <summary>
/// The base of the inference tabs: each builds its ComfyUI graph from its cards; this queues it,
/// follows its progress and puts the outputs into the gallery and the data folder's output folder.
/// </summary>
public abstract partial class InferenceGenerationViewModelBase : LoadableViewModelBase
{
    /// <summary>
    /// The hires fix pass: the sampled latent upscaled by the scale and sampled again at the denoise.
    /// </summary>
    [ObservableProperty]
    private bool isHiresFixEnabled;

    [ObservableProperty]
    private double hiresFixScale = 1.5;

    [ObservableProperty]
    private double hiresFixDenoise = 0.5;

    private const string DefaultFileNameFormat = "{date}_{time}-{model_name}-{seed}";

    protected InferenceGenerationViewModelBase(IServiceProvider services)
    {
        Services = services;
        ClientManager = services.GetRequiredService<IInferenceClientManager>();
        ImageGalleryCardViewModel = services.GetRequiredService<ImageGalleryCardViewModel>();
        ImageFolderCardViewModel = services.GetRequiredService<ImageFolderCardViewModel>();
    }

    protected IServiceProvider Services { get; }

    [JsonIgnore]
    public IInferenceClientManager ClientManager { get; }

    [JsonIgnore]
    public abstract InferenceProjectType ProjectType { get; }

    [JsonIgnore]
    public string TabTitle => Converters.EnumDescriptionConverter.GetDescription(ProjectType);

    [JsonIgnore]
    public ProgressViewModel OutputProgress { get; } = new();

    [JsonIgnore]
    public StackCardViewModel StackCardViewModel { get; } = new();

    public ImageGalleryCardViewModel ImageGalleryCardViewModel { get; }

    public ImageFolderCardViewModel ImageFolderCardViewModel { get; }

    /// <summary>
    /// The tab's seed card, which the generate bar's seed button shows and keeps.
    /// </summary>
    [JsonIgnore]
    public SeedCardViewModel? SeedCard => StackCardViewModel.Cards.OfType<SeedCardViewModel>().FirstOrDefault();

    /// <summary>
    /// Keeps the seed for the next generations, or goes back to a new seed each time.
    /// </summary>
    [RelayCommand]
    private void ToggleSeedKept()
    {
        if (SeedCard is { } card)
            card.IsRandomizeEnabled = !card.IsRandomizeEnabled;
    }

    /// <summary>
    /// The settings a generation is made with, kept in its output images and told by their names.
    /// </summary>
    protected static GenerationParameters Parameters(string model, PromptCardViewModel prompt, SamplerCardViewModel sampler, SeedCardViewModel seed) =>
        new()
        {
            ModelName = model,
            PositivePrompt = prompt.Prompt,
            NegativePrompt = prompt.NegativePrompt,
            Seed = seed.Seed,
            Steps = sampler.Steps,
            CfgScale = sampler.CfgScale,
            Sampler = sampler.SamplerName,
            Width = sampler.Width,
            Height = sampler.Height,
        };

    /// <summary>
    /// Adds the tab's nodes to the graph (uploading its source image if it has one).
    /// </summary>
    protected abstract Task<GenerationParameters> BuildPromptAsync(ComfyGraph graph, ComfyClient client, CancellationToken cancellationToken);

    /// <summary>
    /// Generates with the tab's settings; not connected, offers the connection help instead.
    /// </summary>
    [RelayCommand(IncludeCancelCommand = true)]
    private async Task GenerateImage(CancellationToken cancellationToken)
    {
        if (!ClientManager.IsConnected && !await ShowConnectionHelpAsync())
            return;

        try
        {
            await ClientManager.ConnectAsync(cancellationToken);
            await RunGenerationAsync(cancellationToken);
        }
        catch (OperationCanceledException) { }
        catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError)
        {
            // The server went away: not connected now, so this offers the connection help.
            await ClientManager.CloseAsync();
            await GenerateImage(cancellationToken);
        }
        catch (Exception e)
        {
            Services.GetRequiredService<INotificationService>().Show("Generation failed", GenerationError(e), global::Avalonia.Controls.Notifications.NotificationType.Error);
        }
    }

    /// <summary>
    /// Shows the connection help over the main window; true when the user chose to connect.
    /// </summary>
    protected virtual async Task<bool> ShowConnectionHelpAsync()
    {
        var help = Services.GetRequiredService<InferenceConnectionHelpViewModel>();
        return await help.GetDialog().ShowAsync(App.MainWindow) == FAContentDialogResult.Primary;
    }

    private static string GenerationError(Exception e) =>
        e is Core.Exceptions.ComfyNodeException node ? $"{node.ErrorData.NodeType}: {node.ErrorData.ExceptionMessage}" : e.Message;

    /// <summary>
    /// Puts this tab's project on the prompt queue.
    /// </summary>
    [RelayCommand]
    private void AddToQueue() =>
        Services.GetRequiredService<IPromptQueueService>().Enqueue(
            new PromptQueueItem
            {
                ProjectType = ProjectType,
                Project = new InferenceProjectDocument { ProjectType = ProjectType, State = SaveStateToJsonObject() },
            }
        );

    /// <summary>
    /// Uploads the card's image to the server; returns the name that LoadImage takes.
    /// </summary>
    protected static async Task<string> UploadImageAsync(ComfyClient client, SelectImageCardViewModel card, CancellationToken cancellationToken)
    {
        if (card.ImagePath is not { Length: > 0 } path || !File.Exists(path))
            throw new InvalidOperationException("Select an image first");
        await using var stream = File.OpenRead(path);
        return await client.UploadImageAsync(stream, Path.GetFileName(path), cancellationToken);
    }

    /// <summary>
    /// Adds the model's loaders, then the tab's IP-Adapter (with a reference image) and LayerDiffuse
    /// (with a mode) over the model.
    /// </summary>
    protected async Task<ModelNodes> AddModelAsync(ComfyGraph graph, ComfyClient client, ModelCardViewModel card, CancellationToken cancellationToken)
    {
        var model = await card.AddLoadersAsync(graph, client, cancellationToken);
        if (StackCardViewModel.Cards.OfType<IPAdapterCardViewModel>().FirstOrDefault() is { SelectImageCardViewModel.ImagePath.Length: > 0 } adapter)
        {
            var file = (adapter.SelectedModel ?? ClientManager.IpAdapterModels.FirstOrDefault())?.RelativePath
                ?? throw new InvalidOperationException("The server has no IP-Adapter models");
            var vision = (adapter.SelectedClipVisionModel ?? ClientManager.ClipVisionModels.FirstOrDefault())?.RelativePath
                ?? throw new InvalidOperationException("The server has no CLIP vision models");
            var image = await UploadImageAsync(client, adapter.SelectImageCardViewModel, cancellationToken);
            var applied = graph.Add(
                "IPAdapterAdvanced",
                new JsonObject
                {
                    ["model"] = model.Model,
                    ["ipadapter"] = ComfyGraph.Link(graph.Add("IPAdapterModelLoader", new JsonObject { ["ipadapter_file"] = file })),
                    ["clip_vision"] = ComfyGraph.Link(graph.Add("CLIPVisionLoader", new JsonObject { ["clip_name"] = vision })),
                    ["image"] = ComfyGraph.Link(graph.Add("LoadImage", new JsonObject { ["image"] = image })),
                    ["weight"] = adapter.Weight,
                    ["weight_type"] = adapter.SelectedWeightType ?? adapter.WeightTypes[0],
                    ["combine_embeds"] = "concat",
                    ["start_at"] = adapter.StartAt,
                    ["end_at"] = adapter.EndAt,
                    ["embeds_scaling"] = "V only",
                }
            );
            model = model with { ModelNode = applied };
        }
        if (LayerDiffuseVersion is { } version)
        {
            var config = version == "SDXL" ? "SDXL, Conv Injection" : "SD15, Attention Injection, attn_sharing";
            model = model with { ModelNode = graph.Add("LayeredDiffusionApply", new JsonObject { ["model"] = model.Model, ["config"] = config, ["weight"] = 1.0 }) };
        }
        return model;
    }

    /// <summary>
    /// The model version of the tab's LayerDiffuse mode; null with none.
    /// </summary>
    private string? LayerDiffuseVersion =>
        StackCardViewModel.Cards.OfType<LayerDiffuseCardViewModel>().FirstOrDefault()?.SelectedMode switch
        {
            LayerDiffuseMode.GenerateForegroundWithTransparencySD15 => "SD15",
            LayerDiffuseMode.GenerateForegroundWithTransparencySDXL => "SDXL",
            _ => null,
        };

    /// <summary>
    /// Decodes the sampled latent; with LayerDiffuse, into an image with its transparency.
    /// </summary>
    protected string AddDecode(ComfyGraph graph, string sampled, ModelNodes model)
    {
        var decoded = graph.Add("VAEDecode", new JsonObject { ["samples"] = ComfyGraph.Link(sampled), ["vae"] = model.Vae });
        return LayerDiffuseVersion is not { } version
            ? decoded
            : graph.Add(
                "LayeredDiffusionDecodeRGBA",
                new JsonObject { ["samples"] = ComfyGraph.Link(sampled), ["images"] = ComfyGraph.Link(decoded), ["sd_version"] = version, ["sub_batch_size"] = 16 }
            );
    }

    /// <summary>
    /// Adds the prompt's two encodings and a KSampler over the latent, and the hires fix pass when
    /// it is on; returns the last sampler's id.
    /// </summary>
    protected string AddSampler(
        ComfyGraph graph, ModelNodes model, string latent, PromptCardViewModel prompt, SamplerCardViewModel sampler, SeedCardViewModel seed, int latentOutput = 0)
    {
        var positive = graph.Add("CLIPTextEncode", new JsonObject { ["text"] = prompt.Prompt, ["clip"] = model.Clip });
        var negative = graph.Add("CLIPTextEncode", new JsonObject { ["text"] = prompt.NegativePrompt, ["clip"] = model.Clip });
        string Sample(JsonArray latentImage, double denoise) =>
            graph.Add(
                "KSampler",
                new JsonObject
                {
                    ["model"] = model.Model,
                    ["positive"] = ComfyGraph.Link(positive),
                    ["negative"] = ComfyGraph.Link(negative),
                    ["latent_image"] = latentImage,
                    ["seed"] = seed.Seed,
                    ["steps"] = sampler.Steps,
                    ["cfg"] = sampler.CfgScale,
                    ["sampler_name"] = sampler.SamplerName,
                    ["scheduler"] = sampler.SchedulerName,
                    ["denoise"] = denoise,
                }
            );
        var sampled = Sample(ComfyGraph.Link(latent, latentOutput), sampler.IsDenoiseStrengthEnabled ? sampler.DenoiseStrength : 1);
        if (!IsHiresFixEnabled)
            return sampled;
        var upscaled = graph.Add(
            "LatentUpscaleBy",
            new JsonObject { ["samples"] = ComfyGraph.Link(sampled), ["upscale_method"] = "nearest-exact", ["scale_by"] = HiresFixScale }
        );
        return Sample(ComfyGraph.Link(upscaled), HiresFixDenoise);
    }

    public Task RunGenerationForQueueAsync(CancellationToken cancellationToken) => RunGenerationAsync(cancellationToken);

    protected virtual void OnBeforeGeneration() { }

    private async Task RunGenerationAsync(CancellationToken cancellationToken)
    {
        var client = ClientManager.Client ?? throw new InvalidOperationException("Not connected to ComfyUI");
        OnBeforeGeneration();
        OutputProgress.IsProgressVisible = true;
        OutputProgress.IsIndeterminate = true;
        OutputProgress.Text = "Waiting for the server...";
        try
        {
            var graph = new ComfyGraph();
            var info = await BuildPromptAsync(graph, client, cancellationToken);
            var task = await client.QueuePromptAsync(graph, cancellationToken);
            task.ProgressUpdate += (_, progress) =>
                Dispatcher.UIThread.Post(() =>
                {
                    OutputProgress.IsIndeterminate = false;
                    OutputProgress.Maximum = progress.Maximum;
                    OutputProgress.Value = progress.Value;
                    OutputProgress.Text = $"Step {progress.Value} of {progress.Maximum}";
                });
            await using (cancellationToken.Register(() => client.InterruptPromptAsync().ContinueWith(_ => { })))
                await task.Completion.WaitAsync(cancellationToken);

            var outputs = new List<ImageSource>();
            foreach (var image in await client.GetOutputImagesAsync(task.Id, cancellationToken))
            {
                var bytes = new MemoryStream();
                await using (var stream = await client.GetImageStreamAsync(image, cancellationToken))
                    await stream.CopyToAsync(bytes, cancellationToken);
                var png = bytes.ToArray();
                // The size of the image made (image to image makes the source image's), from the PNG's header.
                var made = png.Length >= 24 && png[1..4] is [(byte)'P', (byte)'N', (byte)'G']
                    ? info with { Width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), Height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)) }
                    : info;
                var file = NewOutputFile(made, Path.GetExtension(image.FileName));
                await File.WriteAllBytesAsync(file, made.WriteToPng(png), cancellationToken);
                outputs.Add(new ImageSource(file));
            }

            ImageGalleryCardViewModel.ImageSources = new AvaloniaList<ImageSource>(outputs);
            ImageGalleryCardViewModel.SelectedImageIndex = 0;
            ImageFolderCardViewModel.Refresh();
        }
        finally
        {
            OutputProgress.ClearProgress();
        }
    }

    /// <summary>
    /// A new file in the output folder, named by the file name pattern of the inference settings.
    /// </summary>
    private FilePath NewOutputFile(GenerationParameters info, string extension)
    {
        var settingsManager = Services.GetRequiredService<ISettingsManager>();
        var now = DateTime.Now;
        var name = (settingsManager.Settings.InferenceOutputImageFileNameFormat ?? DefaultFileNameFormat)
            .Replace("{date}", now.ToString("yyyy-MM-dd"))
            .Replace("{time}", now.ToString("HH-mm-ss"))
            .Replace("{model_name}", Path.GetFileNameWithoutExtension(info.ModelName ?? ""))
            .Replace("{seed}", info.Seed.ToString())
            .Replace("{width}", info.Width.ToString())
            .Replace("{height}", info.Height.ToString());
        name = string.Concat(name.Split(Path.GetInvalidFileNameChars()));
        var dir = ImageFolderCardViewModel.OutputDir;
        dir.Create();
        var file = dir.JoinFile(name + extension);
        for (var i = 1; file.Exists; i++)
            file = dir.JoinFile($"{name}_{i}{extension}");
        return file;
    }
}
