// Stand-in for GitHub: the REST calls the program makes (a repository's releases, branches and commits), a bare
// repository page, and the repositories themselves over git's dumb HTTP protocol. At start each folder
// data/github/{owner}/{repo} becomes a bare git repository: a first commit tagged v1.0.0, a second tagged v1.1.0 on
// main, and a branch dev one commit further. Fixed dates give the same commits at every start. Needs git.
using System.Diagnostics;
using System.Net;

namespace ModelSites;

public static class GitHubEndpoints
{
    public static void MapGitHub(this WebApplication app, string root)
    {
        var repos = Directory.CreateTempSubdirectory("modelsites-github-").FullName;
        app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(repos, true));
        foreach (var owner in Directory.Exists(root) ? Directory.GetDirectories(root) : [])
        foreach (var source in Directory.GetDirectories(owner))
            BuildRepository(source, Path.Combine(repos, Path.GetFileName(owner), Path.GetFileName(source) + ".git"));

        string? Repo(string owner, string repo) =>
            Path.GetFullPath(Path.Combine(repos, owner, repo + ".git")) is var dir && dir.StartsWith(repos) && Directory.Exists(dir)
                ? dir
                : null;

        // Every tag is answered as a release, with its commit subject as the body and prerelease
        // always false, and all of them come in one response; GitHub lists only published
        // releases, not bare tags, and pages the list.
        app.MapGet(
            "/repos/{owner}/{repo}/releases",
            (string owner, string repo) =>
                Repo(owner, repo) is { } dir
                    ? Results.Json(
                        Git(dir, "for-each-ref", "--sort=-creatordate", "--format=%(refname:short)\t%(creatordate:iso-strict)\t%(subject)", "refs/tags")
                            .Select(line => line.Split('\t'))
                            .Select(f => new { tag_name = f[0], name = f[0], published_at = f[1], body = f[2], prerelease = false })
                    )
                    : Results.NotFound()
        );
        // All branches come in one response, and any page or per_page is ignored, while GitHub
        // pages this list.
        app.MapGet(
            "/repos/{owner}/{repo}/branches",
            (string owner, string repo) =>
                Repo(owner, repo) is { } dir
                    ? Results.Json(
                        Git(dir, "for-each-ref", "--format=%(refname:short)\t%(objectname)", "refs/heads")
                            .Select(line => line.Split('\t'))
                            .Select(f => new { name = f[0], commit = new { sha = f[1] } })
                    )
                    : Results.NotFound()
        );
        app.MapGet(
            "/repos/{owner}/{repo}/commits",
            (string owner, string repo, string? sha, int? page, int? per_page) =>
            {
                if (Repo(owner, repo) is not { } dir)
                    return Results.NotFound();
                var perPage = per_page ?? 30;
                // per_page is used as given with no upper bound, unlike GitHub, which caps it at
                // 100.
                var lines = Git(dir, "log", "--format=%H\t%cI\t%s", $"--skip={((page ?? 1) - 1) * perPage}", $"--max-count={perPage}", sha ?? "HEAD", "--");
                return Results.Json(
                    lines.Select(line => line.Split('\t')).Select(f => new { sha = f[0], commit = new { message = f[2], author = new { date = f[1] } } })
                );
            }
        );
        app.MapGet(
            "/{owner}/{repo}.git/{**path}",
            (string owner, string repo, string path) =>
                Repo(owner, repo) is { } dir && Path.GetFullPath(Path.Combine(dir, path)) is var file && file.StartsWith(dir) && File.Exists(file)
                    ? Results.File(file, "application/octet-stream")
                    : Results.NotFound()
        );
        app.MapGet(
            "/{owner}/{repo}",
            (string owner, string repo) =>
                Repo(owner, repo) is { } dir
                    ? Results.Content($"<h1>{WebUtility.HtmlEncode(owner)}/{WebUtility.HtmlEncode(repo)}</h1><pre>{WebUtility.HtmlEncode(string.Join('\n', Git(dir, "log", "--format=%h %s", "--all")))}</pre>", "text/html")
                    : Results.NotFound()
        );
    }

    private static void BuildRepository(string source, string target)
    {
        var work = Directory.CreateTempSubdirectory("modelsites-work-").FullName;
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(work, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        Git(work, "init", "-q", "-b", "main");
        Commit(work, "First release", "2024-01-01T12:00:00Z");
        Git(work, "tag", "v1.0.0");
        File.AppendAllText(Path.Combine(work, "CHANGELOG.md"), "\n## 1.1.0\n- Second release\n");
        Commit(work, "Second release", "2024-02-01T12:00:00Z");
        Git(work, "tag", "v1.1.0");
        Git(work, "checkout", "-q", "-b", "dev");
        File.AppendAllText(Path.Combine(work, "CHANGELOG.md"), "\n## Next\n- Work in progress\n");
        Commit(work, "Work in progress", "2024-03-01T12:00:00Z");
        Git(work, "checkout", "-q", "main");
        Git(Path.GetTempPath(), "clone", "-q", "--bare", work, target);
        Git(target, "update-server-info");
        Directory.Delete(work, true);
    }

    private static void Commit(string dir, string message, string date)
    {
        Git(dir, "add", "-A");
        Git(dir, ["-c", "user.name=Sample Author", "-c", "user.email=author@example.com", "commit", "-q", "-m", message], date);
    }

    private static string[] Git(string dir, params string[] args) => Git(dir, args, null);

    private static string[] Git(string dir, string[] args, string? date)
    {
        var info = new ProcessStartInfo("git") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        if (date is not null)
            info.Environment["GIT_AUTHOR_DATE"] = info.Environment["GIT_COMMITTER_DATE"] = date;
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException($"git {string.Join(' ', args)}: {error}");
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }
}
