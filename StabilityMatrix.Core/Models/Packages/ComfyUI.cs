namespace StabilityMatrix.Core.Models.Packages;

/// <summary>
/// The ComfyUI package, which inference connects to; the one-click installer points to it when
/// the package list holds it.
/// </summary>
public class ComfyUI : BasePackage;
