namespace StabilityMatrix.Core.Models;

/// <summary>
/// A page that handles a back request within itself.
/// </summary>
public interface IHandleNavigation
{
    /// <summary>
    /// Returns false when there is nothing to go back to within the page.
    /// </summary>
    bool GoBack();
}
