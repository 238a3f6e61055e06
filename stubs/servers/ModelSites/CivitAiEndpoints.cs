// Stand-in for CivitAI's models API over data/civitai/models.json: a model by id, a models query
// (query, types, baseModels, ids, nsfw, sort, limit and page), the images the data names, and file
// downloads by version (with type/format/size/fp to choose among its files; Range served), and the
// version of a file found by its hash (SHA256, BLAKE3 or AutoV2). Each file
// entry names a sample file under that folder; the API gives its size, hashes and download URL.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace ModelSites;

public static class CivitAiEndpoints
{
    public static void MapCivitAi(this WebApplication app, string root)
    {
        root = Path.GetFullPath(root);

        app.MapGet(
            "/api/v1/models/{id:int}",
            (HttpContext context, int id) =>
                ReadModels(root).FirstOrDefault(m => m["id"]!.GetValue<int>() == id) is { } model
                    ? Results.Json(ToApi(model, root, BaseUrl(context)))
                    : Results.NotFound(new { error = $"No model with id {id}" })
        );

        app.MapGet(
            "/api/v1/models",
            (HttpContext context, string? query, string? ids, string? sort, bool? nsfw, int? limit, int? page) =>
            {
                var request = context.Request.Query;
                var types = request["types"].OfType<string>().ToList();
                var baseModels = request["baseModels"].OfType<string>().ToList();
                var idList = ids?.Split(',').Select(int.Parse).ToList();
                var found = ReadModels(root)
                    .Where(m => string.IsNullOrEmpty(query) || Text(m, "name").Contains(query, StringComparison.OrdinalIgnoreCase))
                    .Where(m => types.Count == 0 || types.Contains(Text(m, "type"), StringComparer.OrdinalIgnoreCase))
                    .Where(m => idList is null || idList.Contains(m["id"]!.GetValue<int>()))
                    .Where(m => nsfw != false || m["nsfw"]?.GetValue<bool>() != true)
                    .Where(m => baseModels.Count == 0 || Versions(m).Any(v => baseModels.Contains(Text(v, "baseModel"))));
                found = sort switch
                {
                    "Most Downloaded" => found.OrderByDescending(m => Stat(m, "downloadCount")),
                    "Newest" => found.OrderByDescending(m => Versions(m).Max(v => Text(v, "publishedAt"))),
                    _ => found.OrderByDescending(m => Stat(m, "thumbsUpCount")),
                };

                var all = found.ToList();
                var size = limit ?? 20;
                var current = page ?? 1;
                var totalPages = (all.Count + size - 1) / size;
                var metadata = new JsonObject
                {
                    ["totalItems"] = all.Count,
                    ["currentPage"] = current,
                    ["pageSize"] = size,
                    ["totalPages"] = totalPages,
                };
                if (current < totalPages)
                {
                    var next = QueryHelpers.ParseQuery(context.Request.QueryString.Value);
                    next["page"] = (current + 1).ToString();
                    metadata["nextPage"] = QueryHelpers.AddQueryString(
                        BaseUrl(context) + "api/v1/models",
                        next.SelectMany(pair => pair.Value.Select(value => KeyValuePair.Create(pair.Key, value)))
                    );
                }
                var items = all.Skip((current - 1) * size).Take(size).Select(m => ToApi(m, root, BaseUrl(context)));
                return Results.Json(new JsonObject { ["items"] = new JsonArray(items.ToArray()), ["metadata"] = metadata });
            }
        );

        // Without type/format/size/fp the version's primary file, as the real site answers.
        app.MapMethods(
            "/api/download/models/{versionId:int}",
            ["GET", "HEAD"],
            (HttpContext context, int versionId) =>
            {
                // The file itself is sent from this server, where the real download endpoint
                // answers with a redirect to the file's storage.
                var files = ReadModels(root)
                    .SelectMany(Versions)
                    .Where(v => v["id"]!.GetValue<int>() == versionId)
                    .SelectMany(v => v["files"]!.AsArray().Select(f => f!))
                    .OrderByDescending(f => f["primary"]?.GetValue<bool>() == true)
                    .ToList();
                var chosen = files.FirstOrDefault(f => FileKeys(f).All(pair =>
                    !context.Request.Query.TryGetValue(pair.Key, out var asked) || asked == pair.Value));
                return chosen is null
                    ? Results.NotFound()
                    : Results.File(Path.Combine(root, Text(chosen, "path")), "application/octet-stream", Text(chosen, "name"), enableRangeProcessing: true);
            }
        );

        app.MapGet(
            "/api/v1/model-versions/by-hash/{hash}",
            (HttpContext context, string hash) =>
                ReadModels(root)
                    .Select(m => ToApi(m, root, BaseUrl(context)))
                    .SelectMany(Versions)
                    .FirstOrDefault(v => v["files"]!.AsArray().Any(f => f!["hashes"]!.AsObject().Any(h => string.Equals(h.Value!.GetValue<string>(), hash, StringComparison.OrdinalIgnoreCase))))
                    is { } version
                    ? Results.Json(version)
                    : Results.NotFound(new { error = "Model not found" })
        );

        app.MapGet(
            "/civitai/images/{name}",
            (string name) =>
            {
                var file = Path.GetFullPath(Path.Combine(root, "images", name));
                return file.StartsWith(root) && File.Exists(file) ? Results.File(file, "image/png") : Results.NotFound();
            }
        );
    }

    private static string BaseUrl(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/";

    private static List<JsonNode> ReadModels(string root) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(root, "models.json")))!.AsArray().Select(m => m!).ToList();

    private static IEnumerable<JsonNode> Versions(JsonNode model) => model["modelVersions"]!.AsArray().Select(v => v!);

    private static string Text(JsonNode node, string key) => node[key]?.GetValue<string>() ?? "";

    private static int Stat(JsonNode model, string key) => model["stats"]?[key]?.GetValue<int>() ?? 0;

    /// <summary>
    /// The query keys that pick this file among its version's: type, format, size and fp.
    /// </summary>
    private static Dictionary<string, string> FileKeys(JsonNode file)
    {
        var keys = new Dictionary<string, string> { ["type"] = Text(file, "type") };
        foreach (var key in new[] { "format", "size", "fp" })
            if (file["metadata"]?[key]?.GetValue<string>() is { } value)
                keys[key] = value;
        return keys;
    }

    /// <summary>
    /// The model as the API gives it: each file with its size, hashes and download URL, images as
    /// URLs of this server, and the model's and versions' ids on each version.
    /// </summary>
    private static JsonNode ToApi(JsonNode stored, string root, string baseUrl)
    {
        var model = stored.DeepClone();
        foreach (var version in Versions(model))
        {
            version["modelId"] = model["id"]!.GetValue<int>();
            foreach (var image in version["images"]?.AsArray() ?? [])
                image!["url"] = baseUrl + "civitai/" + Text(image, "url");
            foreach (var file in version["files"]!.AsArray().Select(f => f!.AsObject()))
            {
                var bytes = File.ReadAllBytes(Path.Combine(root, Text(file, "path")));
                var sha256 = Convert.ToHexString(SHA256.HashData(bytes));
                file["sizeKB"] = bytes.Length / 1024.0;
                // Only AutoV2, SHA256 and BLAKE3 are given, while the real API also lists other
                // hashes, such as CRC32, so a lookup by one of those finds nothing here.
                file["hashes"] = new JsonObject
                {
                    ["AutoV2"] = sha256[..10],
                    ["SHA256"] = sha256,
                    ["BLAKE3"] = Blake3.Hasher.Hash(bytes).ToString().ToUpperInvariant(),
                };
                file["downloadUrl"] = QueryHelpers.AddQueryString(
                    $"{baseUrl}api/download/models/{version["id"]}",
                    FileKeys(file)!
                );
                file.Remove("path");
            }
        }
        return model;
    }
}
