namespace StabilityMatrix.Avalonia.Controls.Dock;

/// <summary>
/// Base of the views whose layout is a dock of panes.
/// </summary>
public class DockUserControlBase : UserControlBase;
