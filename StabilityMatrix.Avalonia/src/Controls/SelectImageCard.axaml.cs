namespace StabilityMatrix.Avalonia.Controls;

public partial class SelectImageCard : UserControlBase
{
    public SelectImageCard() => InitializeComponent();
}
