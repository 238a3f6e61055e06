using Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Controls;

/// <summary>
/// A content control on a card background; its look is the Card control theme in App.axaml.
/// </summary>
public class Card : ContentControl;
