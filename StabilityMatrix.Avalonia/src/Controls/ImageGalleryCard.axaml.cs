namespace StabilityMatrix.Avalonia.Controls;

public partial class ImageGalleryCard : UserControlBase
{
    public ImageGalleryCard() => InitializeComponent();
}
