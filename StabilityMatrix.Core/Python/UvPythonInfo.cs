namespace StabilityMatrix.Core.Python;

/// <summary>
/// A Python that a package's environment can be made with.
/// </summary>
public record UvPythonInfo(string Version, string InstallPath, bool IsInstalled)
{
    public string UiDisplayVersion => $"Python {Version}";
}
