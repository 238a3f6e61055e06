using System.ComponentModel;
using StabilityMatrix.Core.Inference;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// The connection to the ComfyUI server that inference runs on, and the choices the server offers.
/// </summary>
public interface IInferenceClientManager : INotifyPropertyChanged
{
    ComfyClient? Client { get; }

    bool IsConnected { get; }

    bool IsConnecting { get; }

    /// <summary>
    /// The checkpoint files the server finds, then its diffusion models.
    /// </summary>
    IReadOnlyList<string> Models { get; }

    IReadOnlyList<string> Samplers { get; }

    IReadOnlyList<string> Schedulers { get; }

    /// <summary>
    /// The upscaler model files the server finds, then its plain scale methods.
    /// </summary>
    IReadOnlyList<string> Upscalers { get; }

    IReadOnlyList<HybridModelFile> IpAdapterModels { get; }

    IReadOnlyList<HybridModelFile> ClipVisionModels { get; }

    /// <summary>
    /// Connects to the address in the settings (else SM_COMFYUI_URL, else ComfyUI's default) and
    /// reads the server's choices.
    /// </summary>
    Task ConnectAsync(CancellationToken cancellationToken = default);

    Task CloseAsync();
}
