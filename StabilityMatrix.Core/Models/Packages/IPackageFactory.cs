/*
 * Looks up the packages on offer: all of them, or one by its name.
 */
namespace StabilityMatrix.Core.Models.Packages;

public interface IPackageFactory
{
    IReadOnlyList<BasePackage> GetAllAvailablePackages();

    BasePackage? FindPackageByName(string? packageName);
}
