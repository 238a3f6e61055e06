namespace StabilityMatrix.Avalonia.Controls;

public partial class ImageFolderCard : UserControlBase
{
    public ImageFolderCard() => InitializeComponent();
}
