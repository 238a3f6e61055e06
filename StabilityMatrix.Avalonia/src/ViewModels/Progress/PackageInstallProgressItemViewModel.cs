namespace StabilityMatrix.Avalonia.ViewModels.Progress;

/// <summary>
/// A package install on the progress page: the installer reports its steps through Report and
/// sets IsCompleted when done.
/// </summary>
public class PackageInstallProgressItemViewModel : ProgressItemViewModel
{
    public PackageInstallProgressItemViewModel(string packageName)
    {
        Title = packageName;
    }
}
