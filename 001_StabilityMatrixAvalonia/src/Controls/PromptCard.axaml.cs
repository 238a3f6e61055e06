namespace StabilityMatrix.Avalonia.Controls;

public partial class PromptCard : UserControlBase
{
    public PromptCard() => InitializeComponent();
}
