namespace StabilityMatrix.Core.Models;

/// <summary>
/// A package installed in the data folder, as the inference connection help lists it.
/// </summary>
public class InstalledPackage
{
    public string? DisplayName { get; set; }

    public string? FullPath { get; set; }
}
