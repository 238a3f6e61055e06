namespace StabilityMatrix.Core.Python;

/// <summary>
/// What `pip show` tells of an installed package.
/// </summary>
public record PipShowResult
{
    public required string Name { get; init; }

    public required string Version { get; init; }

    public string? Summary { get; init; }

    public string? Author { get; init; }

    public Uri? ProjectUrl { get; init; }

    public string? License { get; init; }

    /// <summary>
    /// Reads the "Key: value" lines of `pip show` output; a line without a key continues the value
    /// before it (licence texts span lines).
    /// </summary>
    public static PipShowResult Parse(string output)
    {
        var fields = new Dictionary<string, string>();
        string? last = null;
        foreach (var line in output.Split('\n').Select(l => l.TrimEnd('\r')))
        {
            var colon = line.IndexOf(':');
            if (colon > 0 && !line[..colon].Contains(' '))
            {
                last = line[..colon];
                fields[last] = line[(colon + 1)..].Trim();
            }
            else if (last is not null && line.Length > 0)
            {
                fields[last] += "\n" + line.Trim();
            }
        }

        string? Field(string key) => fields.GetValueOrDefault(key) is { Length: > 0 } value ? value : null;
        return new PipShowResult
        {
            Name = Field("Name") ?? throw new FormatException("pip show output has no Name"),
            Version = Field("Version") ?? "",
            Summary = Field("Summary"),
            Author = Field("Author"),
            ProjectUrl = Uri.TryCreate(Field("Home-page"), UriKind.Absolute, out var url) ? url : null,
            License = Field("License"),
        };
    }
}
