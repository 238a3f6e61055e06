using AsyncImageLoader;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// The program's AdvancedImage: loads its Source (a path or URL) off the UI thread.
/// </summary>
public class BetterAdvancedImage : AdvancedImage
{
    public BetterAdvancedImage(Uri? baseUri)
        : base(baseUri) { }

    public BetterAdvancedImage(IServiceProvider serviceProvider)
        : base(serviceProvider) { }

    protected override Type StyleKeyOverride => typeof(AdvancedImage);
}
