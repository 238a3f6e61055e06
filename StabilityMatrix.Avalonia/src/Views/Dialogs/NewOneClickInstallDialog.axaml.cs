/*
 * When the dialog loads, a teaching tip is pointed at the first ComfyUI entry in the package list
 * and opened, and its action button closes it; the tip is opened only when such an entry exists.
 */
using System;
using System.Collections;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DynamicData;
using DynamicData.Binding;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Input;
using KGySoft.CoreLibraries;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Languages;
using StabilityMatrix.Core.Models.Packages;

#pragma warning disable CS0612

namespace StabilityMatrix.Avalonia.Views.Dialogs;

public partial class NewOneClickInstallDialog : UserControlBase
{
    public NewOneClickInstallDialog()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // A missing tip throws instead of skipping the hint without notice.
        var inferenceTip =
            this.FindControl<TeachingTip>("InferenceTeachingTip")
            ?? throw new InvalidOperationException("TeachingTip not found");

        inferenceTip.ActionButtonClick += (_, _) => inferenceTip.IsOpen = false;

        var packages = PackagesRepeater?.ItemsSource as IEnumerable;
        // A null or non-enumerable ItemsSource leaves packages null, so the tip stays unopened.
        var inferencePackage = packages?.Cast<BasePackage>().FirstOrDefault(p => p is ComfyUI);
        if (inferencePackage is not null)
        {
            // The index is the package's position in the repeater's own source, so the tip targets
            // the element that shows that package.
            inferenceTip.Target = PackagesRepeater?.TryGetElement(packages!.IndexOf(inferencePackage));
            inferenceTip.IsOpen = true;
            inferenceTip.CloseButtonCommand = null;
        }
    }
}
