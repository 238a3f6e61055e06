// Stand-in for GitHub's raw file downloads (/{owner}/{repo}/raw/{ref}/{path}), served from the repository's
// folder under data/github (the files of its main branch at start). In JSON files "{github}" becomes this
// server's address, so the extension index (samples/extension-index) names the sample extensions served here.
namespace ModelSites;

public static class ExtensionIndexEndpoints
{
    public static void MapGitHubRawFiles(this WebApplication app, string root) =>
        app.MapGet(
            "/{owner}/{repo}/raw/{branch}/{**path}",
            (HttpRequest request, string owner, string repo, string path) =>
            {
                var file = Path.GetFullPath(Path.Combine(root, owner, repo, path));
                if (!file.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) || !File.Exists(file))
                    return Results.NotFound();
                return file.EndsWith(".json")
                    ? Results.Text(File.ReadAllText(file).Replace("{github}", $"{request.Scheme}://{request.Host}"), "application/json")
                    : Results.File(file, "application/octet-stream");
            }
        );
}
