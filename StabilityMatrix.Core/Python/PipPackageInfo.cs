using System.Text.Json;
using System.Text.Json.Serialization;

namespace StabilityMatrix.Core.Python;

/// <summary>
/// A package installed in a Python environment, as `pip list --format=json` names it.
/// </summary>
public record PipPackageInfo(
    [property: JsonPropertyName("name")] string PackageName,
    [property: JsonPropertyName("version")] string Version
)
{
    /// <summary>
    /// The packages of `pip list --format=json` output.
    /// </summary>
    public static IReadOnlyList<PipPackageInfo> ParseList(string json) =>
        JsonSerializer.Deserialize<List<PipPackageInfo>>(json) ?? [];
}
