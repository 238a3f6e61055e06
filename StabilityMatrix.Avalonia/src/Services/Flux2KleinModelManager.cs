using System.Text.RegularExpressions;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Recognises the companion files of Flux.2 (Klein) models by name: the Flux.2 VAE and the Qwen3
/// text encoders, whose size (4B or 8B) goes with the model's.
/// </summary>
public static partial class Flux2KleinModelManager
{
    public static bool IsFlux2Vae(string name) => Flux2VaeRegex().IsMatch(name);

    public static bool IsKleinTextEncoder(string name) =>
        KleinEncoderRegex().IsMatch(name) && !name.Contains("vl", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the encoder's name gives the size ("4b", "8b"), as a word of its own.
    /// </summary>
    public static bool MatchesEncoderSize(string name, string size) =>
        Regex.IsMatch(name, $@"(?:^|[_ .-]|3){Regex.Escape(size)}(?:[_ .-]|$)", RegexOptions.IgnoreCase);

    /// <summary>
    /// The encoder size a Flux.2 model needs: 8B for the 9B Klein model, else 4B.
    /// </summary>
    public static string GetExpectedEncoderSize(HybridModelFile model) =>
        Regex.IsMatch(model.RelativePath, @"(?:^|[_ .-])9b(?:[_ .-]|$)", RegexOptions.IgnoreCase) ? "8b" : "4b";

    [GeneratedRegex(@"flux[_ .-]?2.*vae", RegexOptions.IgnoreCase)]
    private static partial Regex Flux2VaeRegex();

    [GeneratedRegex(@"qwen[_ .-]*3[_ .-]*\d+b(?:[_ .-]|$)", RegexOptions.IgnoreCase)]
    private static partial Regex KleinEncoderRegex();
}
