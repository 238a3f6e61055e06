namespace StabilityMatrix.Avalonia.Controls;

public partial class IPAdapterCard : UserControlBase
{
    public IPAdapterCard() => InitializeComponent();
}
