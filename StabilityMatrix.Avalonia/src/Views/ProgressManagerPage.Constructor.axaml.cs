using Avalonia.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class ProgressManagerPage : UserControlBase
{
    /// <summary>
    /// Page view listing running background tasks such as downloads and installs.
    /// </summary>
    public ProgressManagerPage()
    {
        // Builds the page layout; must run before controls are used.
        InitializeComponent();
    }
}
