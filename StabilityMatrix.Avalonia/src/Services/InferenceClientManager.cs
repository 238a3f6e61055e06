using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Services;

public partial class InferenceClientManager(ISettingsManager settingsManager) : ObservableObject, IInferenceClientManager
{
    /// <summary>
    /// The plain scale methods of the ImageScaleBy node, offered after the upscaler models.
    /// </summary>
    public const string ScaleMethodPrefix = "scale: ";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnected))]
    private ComfyClient? client;

    [ObservableProperty]
    private bool isConnecting;

    [ObservableProperty]
    private IReadOnlyList<string> models = [];

    [ObservableProperty]
    private IReadOnlyList<string> samplers = [];

    [ObservableProperty]
    private IReadOnlyList<string> schedulers = [];

    [ObservableProperty]
    private IReadOnlyList<string> upscalers = [];

    [ObservableProperty]
    private IReadOnlyList<HybridModelFile> ipAdapterModels = [];

    [ObservableProperty]
    private IReadOnlyList<HybridModelFile> clipVisionModels = [];

    public bool IsConnected => Client is not null;

    public async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        if (IsConnected || IsConnecting)
            return;
        IsConnecting = true;
        var address = settingsManager.Settings.InferenceComfyUrl;
        var newClient = new ComfyClient(baseUrl: string.IsNullOrWhiteSpace(address) ? null : new Uri(address));
        // A server that goes away leaves the page not connected.
        newClient.Closed += (_, _) => Dispatcher.UIThread.Post(async () =>
        {
            if (Client == newClient)
                await CloseAsync();
        });
        try
        {
            await newClient.ConnectAsync(cancellationToken);
            Models =
            [
                .. await newClient.GetNodeOptionNamesAsync("CheckpointLoaderSimple", "ckpt_name", cancellationToken),
                .. await newClient.GetNodeOptionNamesAsync("UNETLoader", "unet_name", cancellationToken),
            ];
            Samplers = await newClient.GetNodeOptionNamesAsync("KSampler", "sampler_name", cancellationToken);
            Schedulers = await newClient.GetNodeOptionNamesAsync("KSampler", "scheduler", cancellationToken);
            var scaleMethods = await newClient.GetNodeOptionNamesAsync("ImageScaleBy", "upscale_method", cancellationToken);
            Upscalers =
            [
                .. await newClient.GetNodeOptionNamesAsync("UpscaleModelLoader", "model_name", cancellationToken),
                .. scaleMethods.Select(method => ScaleMethodPrefix + method),
            ];
            IpAdapterModels = (await newClient.GetNodeOptionNamesAsync("IPAdapterModelLoader", "ipadapter_file", cancellationToken))
                .Select(HybridModelFile.FromRemote).ToList();
            ClipVisionModels = (await newClient.GetNodeOptionNamesAsync("CLIPVisionLoader", "clip_name", cancellationToken))
                .Select(HybridModelFile.FromRemote).ToList();
            Client = newClient;
        }
        catch
        {
            await newClient.DisposeAsync();
            throw;
        }
        finally
        {
            IsConnecting = false;
        }
    }

    public async Task CloseAsync()
    {
        if (Client is { } closing)
        {
            Client = null;
            await closing.DisposeAsync();
        }
    }
}
