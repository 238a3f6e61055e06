// Stand-in for OpenModelDB's site: its JSON API (models index keyed by id, tags, architectures), the
// images and model files it links to (downloads with Range), and a bare model page, over data/openmodeldb.
// The data names images and files by paths under that folder; the API answers them as URLs of this server.
using System.Net;
using System.Text.Json.Nodes;

namespace ModelSites;

public static class OpenModelDbEndpoints
{
    public static void MapOpenModelDb(this WebApplication app, string root)
    {
        root = Path.GetFullPath(root);

        app.MapGet(
            "/api/v1/models.json",
            (HttpContext context) =>
            {
                var baseUrl = $"{context.Request.Scheme}://{context.Request.Host}/";
                var models = ReadJson(root, "models.json");
                foreach (var (_, model) in models)
                {
                    foreach (var image in model!["images"]?.AsArray() ?? [])
                        ToUrls(image!.AsObject(), baseUrl);
                    if (model["thumbnail"] is JsonObject thumbnail)
                        ToUrls(thumbnail, baseUrl);
                    foreach (var resource in model["resources"]!.AsArray())
                    {
                        var urls = resource!["urls"]!.AsArray();
                        resource["size"] = new FileInfo(Path.Combine(root, urls[0]!.GetValue<string>())).Length;
                        for (var i = 0; i < urls.Count; i++)
                            urls[i] = baseUrl + urls[i]!.GetValue<string>();
                    }
                }
                return Results.Json(models);
            }
        );
        app.MapGet("/api/v1/tags.json", () => Results.Json(ReadJson(root, "tags.json")));
        app.MapGet("/api/v1/architectures.json", () => Results.Json(ReadJson(root, "architectures.json")));

        app.MapSampleFiles("", root);

        app.MapGet(
            "/models/{id}",
            (string id) =>
                ReadJson(root, "models.json")[id] is { } model
                    ? Results.Content(
                        $"<h1>{WebUtility.HtmlEncode(model["name"]!.GetValue<string>())}</h1>"
                            + $"<pre>{WebUtility.HtmlEncode(model["description"]!.GetValue<string>())}</pre>",
                        "text/html"
                    )
                    : Results.NotFound()
        );
    }

    /// <summary>
    /// The images and files under the root's images/ and files/ folders, below the prefix (with Range).
    /// </summary>
    public static void MapSampleFiles(this WebApplication app, string prefix, string root) =>
        app.MapMethods(
            prefix + "/{folder:regex(^(images|files)$)}/{name}",
            ["GET", "HEAD"],
            (string folder, string name) =>
            {
                var file = Path.GetFullPath(Path.Combine(root, folder, name));
                if (!file.StartsWith(root) || !File.Exists(file))
                    return Results.NotFound();
                var type = file.EndsWith(".png") ? "image/png" : "application/octet-stream";
                return Results.File(file, type, enableRangeProcessing: true);
            }
        );

    private static JsonObject ReadJson(string root, string name) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(root, name)))!.AsObject();

    /// <summary>
    /// An image's paths ("url", "LR", "SR", "thumbnail") as URLs of this server.
    /// </summary>
    private static void ToUrls(JsonObject image, string baseUrl)
    {
        foreach (var key in image.Select(pair => pair.Key).Where(key => key != "type").ToList())
            image[key] = baseUrl + image[key]!.GetValue<string>();
    }
}
