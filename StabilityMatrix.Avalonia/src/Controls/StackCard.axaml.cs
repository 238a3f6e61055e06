namespace StabilityMatrix.Avalonia.Controls;

public partial class StackCard : UserControlBase
{
    public StackCard() => InitializeComponent();
}
