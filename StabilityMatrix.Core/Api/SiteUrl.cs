namespace StabilityMatrix.Core.Api;

internal static class SiteUrl
{
    /// <summary>
    /// The site's root, ending in '/': the one given, else the environment variable's, else the
    /// real site's.
    /// </summary>
    public static Uri Resolve(Uri? baseUrl, string variable, string defaultUrl)
    {
        var url =
            baseUrl?.ToString()
            ?? (Environment.GetEnvironmentVariable(variable) is { Length: > 0 } fromEnv ? fromEnv : defaultUrl);
        return new Uri(url.TrimEnd('/') + "/");
    }
}
