namespace StabilityMatrix.Core.Models;

/// <summary>
/// The accelerators a package runs on (and the PyTorch build each needs).
/// </summary>
public enum TorchIndex
{
    Cuda,
    Rocm,
    DirectMl,
    Mps,
    Zluda,
    Ipex,
    Cpu,
    None
}
