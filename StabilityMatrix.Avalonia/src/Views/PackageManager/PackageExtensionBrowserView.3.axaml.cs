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
/// Holds no members of its own; behaviour comes from UserControlBase and the compiled bindings in
/// markup.
/// </summary>
public partial class PackageExtensionBrowserView : UserControlBase
{
}
