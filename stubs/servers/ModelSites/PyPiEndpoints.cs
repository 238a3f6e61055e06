// Stand-in for PyPI: its JSON API (/pypi/{name}/json: summary, author, home page, licence and the
// files of each release) and a find-links page of wheels (/wheels/) that pip installs from with
// --no-index --find-links. The wheels are small pure-Python packages that this file builds at start
// into a folder (data/pypi/wheels) from the descriptions in data/pypi/packages.json.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ModelSites;

public static class PyPiEndpoints
{
    public static void MapPyPi(this WebApplication app, string root)
    {
        var packages = JsonNode.Parse(File.ReadAllText(Path.Combine(root, "packages.json")))!.AsObject();
        var wheelsDir = Path.GetFullPath(Path.Combine(root, "wheels"));
        Directory.CreateDirectory(wheelsDir);
        foreach (var (name, package) in packages)
        {
            foreach (var version in package!["versions"]!.AsArray())
                BuildWheel(wheelsDir, name, version!.GetValue<string>(), package);
        }

        app.MapGet(
            "/pypi/{name}/json",
            (HttpContext context, string name) =>
            {
                var key = packages.Select(pair => pair.Key).FirstOrDefault(k => Normalize(k) == Normalize(name));
                if (key is null)
                    return Results.NotFound(new JsonObject { ["message"] = "Not Found" });
                var package = packages[key]!;
                var versions = package["versions"]!.AsArray().Select(v => v!.GetValue<string>()).ToList();
                var releases = new JsonObject();
                foreach (var version in versions)
                {
                    var file = Path.Combine(wheelsDir, WheelName(key, version));
                    // Each release lists one wheel, whose entry has only filename, url,
                    // packagetype, size and a sha256 digest. PyPI's JSON also gives md5 and
                    // blake2b_256 digests and fields such as upload_time, requires_python and
                    // yanked, which are absent here.
                    releases[version] = new JsonArray(
                        new JsonObject
                        {
                            ["filename"] = Path.GetFileName(file),
                            ["url"] = $"{context.Request.Scheme}://{context.Request.Host}/wheels/{Path.GetFileName(file)}",
                            ["packagetype"] = "bdist_wheel",
                            ["size"] = new FileInfo(file).Length,
                            ["digests"] = new JsonObject { ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file))) },
                        }
                    );
                }
                // The info block has these six fields, while PyPI's carries more, such as
                // requires_dist and project_urls. Version is whichever entry comes last in
                // packages.json.
                var info = new JsonObject
                {
                    ["name"] = key,
                    ["version"] = versions[^1],
                    ["summary"] = package["summary"]!.DeepClone(),
                    ["author"] = package["author"]!.DeepClone(),
                    ["home_page"] = package["home_page"]!.DeepClone(),
                    ["license"] = package["license"]!.DeepClone(),
                };
                return Results.Json(new JsonObject { ["info"] = info, ["releases"] = releases });
            }
        );

        app.MapGet(
            "/wheels/",
            () =>
                Results.Content(
                    "<html><body>"
                        + string.Concat(
                            Directory.GetFiles(wheelsDir, "*.whl").Order().Select(Path.GetFileName)
                                .Select(f => $"<a href=\"{WebUtility.HtmlEncode(f)}\">{WebUtility.HtmlEncode(f)}</a><br/>\n")
                        )
                        + "</body></html>",
                    "text/html"
                )
        );

        app.MapGet(
            "/wheels/{file}",
            (string file) =>
            {
                var path = Path.GetFullPath(Path.Combine(wheelsDir, file));
                return path.StartsWith(wheelsDir) && File.Exists(path)
                    ? Results.File(path, "application/octet-stream")
                    : Results.NotFound();
            }
        );
    }

    /// <summary>
    /// A name as PEP 503 compares them: lower case, runs of '-', '_' and '.' as one '-'.
    /// </summary>
    private static string Normalize(string name) => Regex.Replace(name, "[-_.]+", "-").ToLowerInvariant();

    private static string WheelName(string name, string version) =>
        $"{Normalize(name).Replace('-', '_')}-{version}-py3-none-any.whl";

    /// <summary>
    /// A wheel with one module (named after the package) that knows its version, and the metadata
    /// that pip show reads. Written beside and then moved, so a reader never sees half a file.
    /// </summary>
    private static void BuildWheel(string dir, string name, string version, JsonNode package)
    {
        var module = Normalize(name).Replace('-', '_');
        var distInfo = $"{module}-{version}.dist-info";
        var files = new List<(string Path, string Text)>
        {
            ($"{module}/__init__.py", $"\"\"\"{package["summary"]}\"\"\"\n__version__ = \"{version}\"\n"),
            (
                $"{distInfo}/METADATA",
                $"Metadata-Version: 2.1\nName: {name}\nVersion: {version}\nSummary: {package["summary"]}\n"
                    + $"Home-page: {package["home_page"]}\nAuthor: {package["author"]}\nLicense: {package["license"]}\n"
            ),
            ($"{distInfo}/WHEEL", "Wheel-Version: 1.0\nGenerator: sm-stand-in\nRoot-Is-Purelib: true\nTag: py3-none-any\n"),
        };
        var record = new StringBuilder();
        foreach (var (path, text) in files)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var hash = Convert.ToBase64String(SHA256.HashData(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            record.Append($"{path},sha256={hash},{bytes.Length}\n");
        }
        record.Append($"{distInfo}/RECORD,,\n");
        files.Add(($"{distInfo}/RECORD", record.ToString()));

        var target = Path.Combine(dir, WheelName(name, version));
        var temp = $"{target}.{Guid.NewGuid():N}.tmp";
        using (var zip = ZipFile.Open(temp, ZipArchiveMode.Create))
        {
            foreach (var (path, text) in files)
            {
                var entry = zip.CreateEntry(path);
                entry.LastWriteTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
                using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
                writer.Write(text);
            }
        }
        File.Move(temp, target, overwrite: true);
    }
}
