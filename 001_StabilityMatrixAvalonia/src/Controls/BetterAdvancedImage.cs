using AsyncImageLoader;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// An image loaded from a path or URL off the UI thread, drawn with rounded corners.
/// </summary>
public class BetterAdvancedImage() : AdvancedImage((Uri?)null)
{
    protected override Type StyleKeyOverride => typeof(AdvancedImage);
}
