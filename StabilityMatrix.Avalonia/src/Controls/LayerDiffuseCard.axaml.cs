namespace StabilityMatrix.Avalonia.Controls;

public partial class LayerDiffuseCard : UserControlBase
{
    public LayerDiffuseCard() => InitializeComponent();
}
