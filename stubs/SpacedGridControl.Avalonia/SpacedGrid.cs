// Stands in for SpacedGridControl.Avalonia: SpacedGrid (Avalonia 12's Grid has RowSpacing/ColumnSpacing).
using Avalonia.Controls;

namespace SpacedGridControl.Avalonia;

public class SpacedGrid : Grid { }
