/*
 * Exposes whether the current operating system is Windows, as one static property.
 */
namespace StabilityMatrix.Core.Helper;

public static class Compat
{
    public static bool IsWindows => OperatingSystem.IsWindows();
}
