/*
 * Code-behind whose constructor only loads the page's markup-defined controls through
 * InitializeComponent.
 */
using FluentAvalonia.Styling;
using StabilityMatrix.Avalonia.Controls;

namespace StabilityMatrix.Avalonia.Views;

public partial class OpenModelDbBrowserPage : UserControlBase
{
    public OpenModelDbBrowserPage()
    {
        this.InitializeComponent();
    }
}
