/*
 * Code-behind for a video player control that exposes two static commands acting on an
 * ImageSource's local file: one passes its full path to ProcessRunner.OpenUrl, the other hands the
 * file to the app clipboard; both return without effect when no local file exists.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.Extensions;
using StabilityMatrix.Avalonia.Models;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Controls;

public partial class VideoPlayerView : UserControl
{
    /// <summary>
    /// Static, so one command instance is shared by every view, and the target comes only from the
    /// command parameter.
    /// </summary>
    public static AsyncRelayCommand<ImageSource> CopyFileCommand { get; } =
        new AsyncRelayCommand<ImageSource>(CopyFile);

    public static RelayCommand<ImageSource> OpenExternalCommand { get; } =
        new RelayCommand<ImageSource>(OpenExternal);

    public VideoPlayerView()
    {
        InitializeComponent();
    }

    private static void OpenExternal(ImageSource? imageSource)
    {
        // A null source and a null LocalFile both end here.
        if (imageSource?.LocalFile is not { } localFile)
            return;

        Core.Processes.ProcessRunner.OpenUrl(localFile.FullPath);
    }

    private static async Task CopyFile(ImageSource? imageSource)
    {
        if (imageSource?.LocalFile is not { } localFile)
            return;

        await App.Clipboard.SetFileDataObjectAsync(localFile);
    }
}
