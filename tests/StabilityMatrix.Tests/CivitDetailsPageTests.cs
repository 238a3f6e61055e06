using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

public class CivitDetailsPageTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    private CivitApiClient NewClient() => new(new HttpClient(), fixture.Client.BaseUrl);

    private CivitDetailsPageViewModel NewViewModel() =>
        new(
            NewClient(),
            App.Services.GetRequiredService<ITrackedDownloadService>(),
            App.Services.GetRequiredService<ISettingsManager>(),
            App.Services.GetRequiredService<INavigationService<MainWindowViewModel>>(),
            App.Services
        );

    [AvaloniaFact]
    public async Task LoadedModel_DownloadsItsFileToAFolderPickedFromTheMenu_WithItsInfo_DeleteRemovesIt()
    {
        var libraryDir = App.Services.GetRequiredService<ISettingsManager>().LibraryDir;
        var chosen = Path.Combine(libraryDir, "Models", "Lora", "Styles");
        // The Styles subfolder is made before loading so the folder menu has a nested entry to
        // list.
        Directory.CreateDirectory(chosen);
        var viewModel = NewViewModel();
        // The model is loaded before the page is shown, so the asserts below need no waiting.
        await viewModel.LoadAsync(4202);
        var window = new Window { Width = 1280, Height = 900, Content = new CivitDetailsPage { DataContext = viewModel } };
        window.Show();

        Assert.Equal(("Sample Style LoRA", "LORA", "v1.0"), (viewModel.ModelName, viewModel.DisplayModelType, viewModel.VersionName));
        Assert.Equal(["style", "watercolor", "painting"], viewModel.Tags);
        Assert.Equal(75, viewModel.SelectedFileInfo!.Metadata.ThumbsUpPercentage);
        Assert.EndsWith("civitai/images/lora.png", viewModel.SelectedImage!.Url);
        Assert.False(viewModel.IsInstalled);

        // The download button's folder menu lists the LoRA folder and the folder under it.
        var button = window.GetVisualDescendants().OfType<SplitButton>().Single();
        var menu = (FAMenuFlyout)button.Flyout!;
        // The menu is opened first, as a user would open it, and its items are read afterwards.
        menu.ShowAt(button);
        var items = menu.ItemsSource!.OfType<FAMenuFlyoutItem>().ToList();
        Assert.Equal([Path.Combine("Models", "Lora"), Path.Combine("Models", "Lora", "Styles")], items.Select(i => i.Text));
        menu.Hide();
        // items[1] is Models/Lora/Styles, per the order asserted just above.
        items[1].Command!.Execute(items[1].CommandParameter);

        await Until(() => viewModel.IsInstalled, window);
        var file = Path.Combine(chosen, "sampleStyleLora.safetensors");
        Assert.Equal("sample weights: sampleStyleLora.safetensors\n", File.ReadAllText(file));
        var info = ConnectedModelInfo.ReadBeside(file)!;
        Assert.Equal((4202, 5401, "SD 1.5"), (info.ModelId, info.VersionId, info.BaseModel));
        // The SHA256 kept in the info file must equal the one the site reported for the selected
        // file.
        Assert.Equal(viewModel.SelectedFileInfo.Metadata.HashSha256, info.Hashes["SHA256"]);
        Assert.True(viewModel.ModelVersions.Single().IsInstalled);
        // A layout pass first makes IsEffectivelyVisible reflect the installed state before the
        // lookup.
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Installed" && t.IsEffectivelyVisible);

        var delete = window.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("danger"));
        // No wait follows, so the delete command is expected to remove both files and clear
        // IsInstalled before it returns.
        delete.Command!.Execute(null);
        Assert.False(File.Exists(file));
        Assert.False(File.Exists(ConnectedModelInfo.PathBeside(file)));
        Assert.False(viewModel.IsInstalled);
        window.Close();
    }

    [AvaloniaFact]
    public void Open_ShowsThePageInTheMainWindowsFrame_BackReturns()
    {
        var window = App.Services.GetRequiredService<MainWindow>();
        window.Show();
        var frame = window.GetVisualDescendants().OfType<FAFrame>().Single();
        var before = frame.Content;

        var viewModel = NewViewModel();
        // Model 4201 and version 5301 are opened through the main window's navigation, which puts
        // a details page bound to this same view model into the frame.
        viewModel.Open(4201, 5301);
        Assert.IsType<CivitDetailsPage>(frame.Content);
        Assert.Same(viewModel, ((Control)frame.Content!).DataContext);

        // Going back must restore the very content object that was in the frame before.
        App.Services.GetRequiredService<INavigationService<MainWindowViewModel>>().GoBack();
        Assert.Same(before, frame.Content);
    }

    /// <summary>
    /// A plain Fact with no headless UI, since the dialog's file choice is pure view-model logic.
    /// </summary>
    [Fact]
    public async Task BulkDownload_PrecisionPrunedAndVaeOptionsPickOneModelFilePerVersion()
    {
        var dialog = new ConfirmBulkDownloadDialogViewModel
        {
            Model = await NewClient().GetModelAsync(4201, TestContext.Current.CancellationToken),
        };
        string[] Chosen() => dialog.FilesToDownload.Select(f => f.FileViewModel.CivitFile.Name).ToArray();
        Assert.Equal(["Any", "fp16", "fp32"], dialog.AvailablePrecisions);

        // With the defaults (precision Any, pruned preferred) each version gives its pruned file,
        // v2.0's first. The two versions give fp16 and fp32 respectively.
        Assert.Equal(["sampleCheckpoint_v20_pruned_fp16.safetensors", "sampleCheckpoint_v10_pruned_fp32.safetensors"], Chosen());
        dialog.SelectedPrecision = "fp16";
        // With fp16, v1.0 falls to its full fp16 file because no pruned fp16 one is chosen there.
        Assert.Equal(["sampleCheckpoint_v20_pruned_fp16.safetensors", "sampleCheckpoint_v10_full_fp16.safetensors"], Chosen());
        dialog.SelectedPrecision = "fp32";
        dialog.PreferPruned = false;
        dialog.IncludeVae = true;
        // With fp32, no pruned preference and the VAE included, v2.0 gives its full fp32 file plus
        // its VAE. v1.0 still gives its pruned fp32 file.
        Assert.Equal(
            [
                "sampleCheckpoint_v20_full_fp32.safetensors",
                "sampleCheckpoint_v20.vae.safetensors",
                "sampleCheckpoint_v10_pruned_fp32.safetensors",
            ],
            Chosen()
        );
        // The summary counts the three chosen files; the rest of the text is not checked.
        Assert.StartsWith("3 files (", dialog.DownloadSummary);
    }
}
