using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using StabilityMatrix.Core.Api;

namespace StabilityMatrix.Core.Models.Packages;

/// <summary>
/// The packages the program offers, read from the package data file shipped with it (packages.json).
/// </summary>
public class PackageFactory : IPackageFactory
{
    private static readonly JsonSerializerOptions SerializerOptions =
        new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    private readonly List<BasePackage> packages;

    public PackageFactory(GithubApiClient githubApi)
    {
        using var stream = typeof(PackageFactory).Assembly.GetManifestResourceStream("packages.json")!;
        // ComfyUI is made as its own type, which the one-click installers and inference look for.
        packages = JsonSerializer.Deserialize<List<JsonObject>>(stream, SerializerOptions)!
            .Select(p => (BasePackage)p.Deserialize(p["name"]?.GetValue<string>() == "ComfyUI" ? typeof(ComfyUI) : typeof(BasePackage), SerializerOptions)!)
            .ToList();
        foreach (var package in packages)
            package.GithubUrl = githubApi.GetRepositoryUrl(package.Author, package.Repository);
    }

    public IReadOnlyList<BasePackage> GetAllAvailablePackages() => packages;

    public BasePackage? FindPackageByName(string? packageName) => packages.FirstOrDefault(p => p.Name == packageName);
}
