using AsyncImageLoader;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views.PackageManager;

/// <summary>
/// Holds no members of its own; the other parts of this class build the layout and its bindings in
/// code.
/// </summary>
public partial class PackageExtensionBrowserView : UserControlBase
{
}
