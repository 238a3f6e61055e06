// Stand-in for HuggingFace's model API: model search with sort and cursor paging, a repository's
// file tree, and file downloads (with Range), over data/huggingface (models.json and repos/owner/name/).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace ModelSites;

public static class HuggingFaceEndpoints
{
    public static void MapHuggingFace(this WebApplication app, string root)
    {
        var reposDir = Path.GetFullPath(Path.Combine(root, "repos"));

        app.MapGet(
            "/api/models",
            (HttpContext context, string? search, string? sort, int? direction, int? limit, int? cursor) =>
            {
                var models = JsonNode.Parse(File.ReadAllText(Path.Combine(root, "models.json")))!.AsArray();
                IEnumerable<JsonNode> found = models
                    .Select(model => model!)
                    .Where(model =>
                        string.IsNullOrEmpty(search)
                        || model["id"]!.GetValue<string>().Contains(search, StringComparison.OrdinalIgnoreCase)
                    );
                if (!string.IsNullOrEmpty(sort))
                {
                    found = direction == -1
                        ? found.OrderByDescending(model => SortKey(model[sort]))
                        : found.OrderBy(model => SortKey(model[sort]));
                }

                var list = found.ToList();
                // The cursor is a plain offset into the result list, where the Hub's next link
                // carries an opaque cursor.
                var start = cursor ?? 0;
                var size = limit ?? 30;
                var page = list.Skip(start).Take(size).Select(model => model.DeepClone()).ToList();
                foreach (var model in page)
                {
                    model["author"] = model["id"]!.GetValue<string>().Split('/')[0];
                }

                if (start + size < list.Count)
                {
                    var query = QueryHelpers.ParseQuery(context.Request.QueryString.Value);
                    query["cursor"] = (start + size).ToString();
                    var next = QueryHelpers.AddQueryString(
                        $"{context.Request.Scheme}://{context.Request.Host}{context.Request.Path}",
                        query.SelectMany(pair => pair.Value.Select(value => KeyValuePair.Create(pair.Key, value)))
                    );
                    context.Response.Headers.Link = $"<{next}>; rel=\"next\"";
                }
                return Results.Json(new JsonArray(page.ToArray()));
            }
        );

        app.MapGet(
            "/api/models/{owner}/{name}/tree/{revision}/{**path}",
            (string owner, string name, string revision, string? path, bool? recursive) =>
            {
                var repoDir = Path.Combine(reposDir, owner, name);
                var dir = Path.GetFullPath(Path.Combine(repoDir, path ?? ""));
                // Only the revision main is known here, so any other branch, tag or commit hash
                // gives 404, whereas the Hub accepts them.
                if (revision != "main" || !dir.StartsWith(reposDir) || !Directory.Exists(dir))
                {
                    return Results.NotFound(new { error = "Repository not found" });
                }

                var option = recursive == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                var entries = new DirectoryInfo(dir)
                    .EnumerateFileSystemInfos("*", option)
                    .Select(entry => new
                    {
                        type = entry is DirectoryInfo ? "directory" : "file",
                        size = entry is FileInfo file ? file.Length : 0,
                        path = Path.GetRelativePath(repoDir, entry.FullName).Replace('\\', '/')
                    })
                    .OrderBy(entry => entry.path, StringComparer.Ordinal);
                return Results.Json(entries);
            }
        );

        // GET and HEAD, as the real site answers both; Range requests get 206 and the asked bytes.
        app.MapMethods(
            "/{owner}/{name}/resolve/{revision}/{**path}",
            ["GET", "HEAD"],
            (string owner, string name, string revision, string path) =>
            {
                var file = Path.GetFullPath(Path.Combine(reposDir, owner, name, path));
                // As with the tree, any revision other than main gives 404 here, unlike the Hub.
                if (revision != "main" || !file.StartsWith(reposDir) || !File.Exists(file))
                {
                    return Results.NotFound();
                }
                return Results.File(file, "application/octet-stream", enableRangeProcessing: true);
            }
        );
    }

    /// <summary>
    /// Numbers sort as numbers, anything else (ISO dates) as text.
    /// </summary>
    private static (double Number, string Text) SortKey(JsonNode? value) =>
        value?.GetValueKind() == System.Text.Json.JsonValueKind.Number
            ? (value.GetValue<double>(), "")
            : (0, value?.ToString() ?? "");
}
