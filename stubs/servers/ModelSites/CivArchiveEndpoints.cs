// Stand-in for CivArchive's site, under /civarchive/: model search with type and base-model filters,
// a model's details (versions, files with their size, SHA256 and mirrors, images), the files and
// images themselves (with Range) and a bare model page, over data/civarchive (models.json, files/, images/).
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ModelSites;

public static class CivArchiveEndpoints
{
    public static void MapCivArchive(this WebApplication app, string root)
    {
        root = Path.GetFullPath(root);

        app.MapGet(
            "/civarchive/api/search",
            (HttpContext context, string? query) =>
            {
                var types = context.Request.Query["type"].ToArray();
                var baseModels = context.Request.Query["baseModel"].ToArray();
                var found = ReadModels(root, BaseUrl(context))
                    .Where(model =>
                        (types.Length == 0 || types.Contains(Text(model["type"])))
                        && (baseModels.Length == 0 || baseModels.Contains(Text(model["versions"]![0]!["baseModel"])))
                        && (
                            string.IsNullOrWhiteSpace(query)
                            || new[] { Text(model["name"]), Text(model["creator"]) }
                                .Concat(model["tags"]!.AsArray().Select(Text))
                                .Any(text => text.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase))
                        )
                    )
                    .OrderByDescending(model => model["downloadCount"]!.GetValue<long>())
                    .Select(model =>
                    {
                        var version = model["versions"]![0]!;
                        var primary = version["files"]!.AsArray().FirstOrDefault(f => f!["isPrimary"]!.GetValue<bool>());
                        return new JsonObject
                        {
                            ["id"] = model["id"]!.GetValue<int>(),
                            ["versionId"] = version["id"]!.GetValue<int>(),
                            ["name"] = Text(model["name"]),
                            ["versionName"] = Text(version["name"]),
                            ["creator"] = Text(model["creator"]),
                            ["modelType"] = Text(model["type"]),
                            ["baseModel"] = Text(version["baseModel"]),
                            ["imageUrl"] = version["images"]!.AsArray().FirstOrDefault()?.DeepClone(),
                            ["sha256"] = primary?["sha256"]?.DeepClone(),
                            ["fileName"] = primary?["name"]?.DeepClone(),
                            ["source"] = Text(model["source"]),
                            ["isNsfw"] = model["nsfw"]!.GetValue<bool>(),
                            ["isDeleted"] = model["isDeleted"]!.GetValue<bool>(),
                            ["downloadCount"] = model["downloadCount"]!.GetValue<long>(),
                            ["createdAt"] = version["createdAt"]!.DeepClone(),
                        };
                    });
                return Results.Json(new JsonArray(found.ToArray<JsonNode?>()));
            }
        );

        app.MapGet(
            "/civarchive/api/models/{id:int}",
            (HttpContext context, int id) =>
                ReadModels(root, BaseUrl(context)).FirstOrDefault(model => model["id"]!.GetValue<int>() == id) is { } model
                    ? Results.Json(model)
                    : Results.NotFound()
        );

        app.MapSampleFiles("/civarchive", root);

        app.MapGet(
            "/civarchive/models/{id:int}",
            (HttpContext context, int id) =>
                ReadModels(root, BaseUrl(context)).FirstOrDefault(model => model["id"]!.GetValue<int>() == id) is { } model
                    ? Results.Content(
                        $"<h1>{WebUtility.HtmlEncode(Text(model["name"]))}</h1><pre>{WebUtility.HtmlEncode(Text(model["description"]))}</pre>",
                        "text/html"
                    )
                    : Results.NotFound()
        );
    }

    private static string BaseUrl(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/civarchive/";

    private static string Text(JsonNode? node) => node?.GetValue<string>() ?? "";

    /// <summary>
    /// The models of models.json, their paths as URLs of this server, each file with its size and
    /// SHA256 (read from the file) and its mirrors named by the file's name.
    /// </summary>
    private static IEnumerable<JsonNode> ReadModels(string root, string baseUrl)
    {
        foreach (var model in JsonNode.Parse(File.ReadAllText(Path.Combine(root, "models.json")))!.AsArray())
        {
            foreach (var version in model!["versions"]!.AsArray())
            {
                var images = version!["images"]!.AsArray();
                for (var i = 0; i < images.Count; i++)
                    images[i] = baseUrl + Text(images[i]);
                foreach (var file in version["files"]!.AsArray())
                {
                    var path = Path.Combine(root, "files", Text(file!["name"]));
                    file["size"] = new FileInfo(path).Length;
                    file["sha256"] = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path)));
                    foreach (var mirror in file["mirrors"]!.AsArray())
                    {
                        mirror!["fileName"] ??= Text(file["name"]);
                        if (!Text(mirror["url"]).Contains("://"))
                            mirror["url"] = baseUrl + Text(mirror["url"]);
                    }
                }
            }
            yield return model;
        }
    }
}
