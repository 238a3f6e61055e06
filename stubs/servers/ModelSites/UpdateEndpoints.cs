// Stand-in for the program's update server, over data/update: the manifest of the newest version
// (update/manifest.json), the changelog (update/changelog.md) and the update archives, each zipped
// on request from the folder of that name (update/files/{name}.zip).
using System.IO.Compression;

namespace ModelSites;

public static class UpdateEndpoints
{
    public static void MapUpdates(this WebApplication app, string root)
    {
        root = Path.GetFullPath(root);
        app.MapGet("/update/manifest.json", () => Results.File(Path.Combine(root, "manifest.json"), "application/json"));
        app.MapGet("/update/changelog.md", () => Results.File(Path.Combine(root, "changelog.md"), "text/markdown"));
        app.MapGet(
            "/update/files/{name}.zip",
            (string name) =>
            {
                var folder = Path.GetFullPath(Path.Combine(root, name));
                if (!folder.StartsWith(root) || !Directory.Exists(folder))
                    return Results.NotFound();
                var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(folder, zip);
                return Results.File(zip.ToArray(), "application/zip");
            }
        );
    }
}
