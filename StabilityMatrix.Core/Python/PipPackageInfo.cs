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
    /// The packages of `pip list --format=json` output (its JSON line; warnings may stand around it).
    /// </summary>
    public static IReadOnlyList<PipPackageInfo> ParseList(string output) =>
        JsonSerializer.Deserialize<List<PipPackageInfo>>(
            output.Split('\n').FirstOrDefault(line => line.TrimStart().StartsWith('[')) ?? "[]"
        ) ?? [];
}
