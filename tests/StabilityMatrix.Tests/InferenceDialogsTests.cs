/*
 * UI and view-model tests of the inference dialogs and prompt checks. Each test writes model files
 * into a library folder of its own through a private ModelIndexService. The tests cover the model
 * picker's filters, sorting and confirm step; a painted mask saved as PNG; finding and downloading
 * a Flux model's missing companions; prompt error markers; and the connection-help dialog's
 * install or launch mode. The download test points the Hugging Face client at the fixture's
 * address through an environment variable. It also reads the app's shared notification service.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Avalonia.ViewModels.Progress;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Helper;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

/// <summary>
/// The inference dialogs (model picker, mask, missing companions) and the prompt's error markers,
/// each over a data folder of its own.
/// </summary>
public class InferenceDialogsTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// xUnit creates a new instance of the class for every test, so each test gets a fresh index
    /// and folder.
    /// </summary>
    private readonly ModelIndexService index = NewIndex();

    /// <summary>
    /// A SettingsManager of its own, not the app's, keeps these files out of the shared library.
    /// The "N" format gives 32 hex digits without dashes, so folder names do not collide.
    /// </summary>
    private static ModelIndexService NewIndex()
    {
        var settings = new SettingsManager();
        settings.SetLibraryDir(Path.Combine(Path.GetTempPath(), "sm-dialogs-" + Guid.NewGuid().ToString("N")));
        return new ModelIndexService(settings);
    }

    /// <summary>
    /// Each file's content is its own relative path. With a base model, a ConnectedModelInfo named
    /// after the file is saved beside it; for example, "StableDiffusion/beta.safetensors" gets the
    /// model name "beta".
    /// </summary>
    private void Write(string relativePath, string? baseModel = null)
    {
        var path = Path.Combine(index.ModelsDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, relativePath);
        if (baseModel is not null)
            new ConnectedModelInfo { ModelName = Path.GetFileNameWithoutExtension(path), BaseModel = baseModel }.SaveBeside(path);
    }

    [AvaloniaFact]
    public void PickerFiltersAndSortsTheLocalModels_DoubleClickChoosesOne()
    {
        // Only checkpoint and diffusion-model files are expected in the picker; the Lora file
        // checks that other folders stay out.
        Write("StableDiffusion/beta.safetensors", "SD 1.5");
        Write("StableDiffusion/alpha.safetensors", "SDXL 1.0");
        Write("DiffusionModels/flux1-dev.safetensors", "Flux.1 D");
        Write("Lora/style.safetensors", "SD 1.5");
        // Refresh must run before the picker is built. The one saved category, holding beta,
        // becomes the picker's single category option.
        index.Refresh();
        index.SaveCategories([new ModelCategory { Name = "Favourites", Models = ["StableDiffusion/beta.safetensors"] }]);

        var picker = new ModelPickerDialogViewModel(index);
        var window = new Window { Width = 1000, Height = 800, Content = new ModelPickerDialog { DataContext = picker } };
        window.Show(); // loading the dialog reads the models of the checkpoint and diffusion-model folders
        // Running the queued dispatcher jobs lets the loading that Show starts finish before the
        // asserts.
        Dispatcher.UIThread.RunJobs();

        // The default order is ascending by name across both folders. RelativePath has no folder
        // prefix.
        Assert.Equal(["alpha", "beta", "flux1-dev"], picker.FilteredModels.Select(m => m.Local!.DisplayName));
        Assert.Equal("flux1-dev.safetensors", picker.FilteredModels[2].RelativePath);
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "alpha");

        // Restricted to checkpoints and sorted descending, only beta and alpha remain, in that
        // order.
        picker.IsFolderTypeCheckpoints = true;
        picker.SelectedSortDirection = ListSortDirection.Descending;
        Assert.Equal(["beta", "alpha"], picker.FilteredModels.Select(m => m.Local!.DisplayName));

        picker.BaseModelOptions.Single(o => o.Name == "SDXL 1.0").IsSelected = true;
        Assert.Equal(["alpha"], picker.FilteredModels.Select(m => m.Local!.DisplayName));
        Assert.Equal("SDXL 1.0", picker.BaseModelFilterLabel);

        // Clearing the filters first matters; otherwise the SDXL filter would hide beta.
        picker.ClearFiltersCommand.Execute(null);
        picker.CategoryOptions.Single().IsSelected = true;
        Assert.Equal(["beta"], picker.FilteredModels.Select(m => m.Local!.DisplayName));
        picker.ClearFiltersCommand.Execute(null);
        // "flux.1" is not in the file name flux1-dev; among this model's values only its base
        // model "Flux.1 D" contains it.
        picker.SearchText = "flux.1";
        picker.SelectedSortMode = CheckpointSortMode.FileName;
        Assert.Equal(["flux1-dev"], picker.FilteredModels.Select(m => m.Local!.DisplayName));
        Assert.True(picker.HasActiveFilters);

        // The grid view shows the filtered models as cards.
        picker.IsGridView = true;
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        // With one model left after filtering, exactly one visible grid card must be drawn.
        Assert.Single(window.GetVisualDescendants().OfType<Border>(), b => b.Classes.Contains("model-grid-card") && b.IsEffectivelyVisible);

        var closed = false;
        picker.CloseDialogRequested += (_, _) => closed = true;
        // Confirming raises CloseDialogRequested and sets SelectedModel; its DiffusionModels
        // folder type shows flux1-dev was the one chosen.
        picker.ConfirmModelCommand.Execute(picker.FilteredModels[0]);
        Assert.True(closed);
        Assert.Equal(SharedFolderType.DiffusionModels, picker.SelectedModel!.Local!.FolderType);
    }

    [Fact]
    public void SavedMaskHoldsThePaintedArea()
    {
        var source = Path.Combine(index.ModelsDir, "source.png");
        Directory.CreateDirectory(index.ModelsDir);
        using (var image = new SKBitmap(100, 80))
        {
            image.Erase(SKColors.Green);
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(source, data.ToArray());
        }
        var editor = new MaskEditorViewModel();
        editor.PaintCanvasViewModel.SourceImagePath = source;
        // No mask counts as used until a stroke is painted.
        Assert.False(editor.IsMaskUsed);
        editor.PaintCanvasViewModel.PaintBrushSize = 10;
        // A 10-pixel brush from (10,40) to (60,40) covers (35,40). (35,10) is 30 pixels above the
        // stroke and (90,40) is past its end, so both stay black in the saved mask.
        editor.PaintCanvasViewModel.BeginStroke(new(10, 40));
        editor.PaintCanvasViewModel.ContinueStroke(new(60, 40));
        Assert.True(editor.IsMaskUsed);

        var maskFile = Path.Combine(index.ModelsDir, "mask.png");
        editor.PaintCanvasViewModel.Save(maskFile, asMask: true);

        using var mask = SKBitmap.Decode(maskFile);
        // The mask keeps the source image's 100 by 80 size.
        Assert.Equal((100, 80), (mask.Width, mask.Height));
        Assert.Equal(SKColors.White, mask.GetPixel(35, 40));
        Assert.Equal(SKColors.Black, mask.GetPixel(35, 10));
        Assert.Equal(SKColors.Black, mask.GetPixel(90, 40));
    }

    [AvaloniaFact]
    public async Task MissingCompanionsOfAFluxModelAreFoundAndDownloaded()
    {
        // The environment variable is process-wide, so it stays set for later tests.
        Environment.SetEnvironmentVariable(HuggingFaceApiClient.BaseUrlVariable, fixture.Client.BaseUrl.ToString());
        // clip_l is present, so only the T5 encoder and the Flux VAE should be reported missing.
        Write("DiffusionModels/flux1-dev.safetensors", "Flux.1 D");
        Write("TextEncoders/clip_l.safetensors");
        index.Refresh();
        var model = ModelPickerDialogViewModel.ToHybrid(index.FindByFolderType(SharedFolderType.DiffusionModels).Single());

        var missing = DownloadMissingModelsViewModel.FindMissing(index, model);
        Assert.Equal(["T5-XXL text encoder", "Flux VAE (ae.safetensors)"], missing.Select(c => c.DisplayName));

        var dialog = new DownloadMissingModelsViewModel(App.Services.GetRequiredService<ITrackedDownloadService>(), index);
        foreach (var companion in missing)
            dialog.AddItem(companion);
        dialog.OnLoaded();
        // Size lookups run in the background; this polls up to 300 times at 10 ms each.
        for (var i = 0; i < 300 && dialog.IsCalculatingSizes; i++)
            await Task.Delay(10);
        // The total is 144 + 91 = 235 bytes.
        Assert.Equal([144L, 91L], dialog.Items.Select(i => i.FileSize));
        Assert.Equal("235 B", dialog.TotalSizeText);

        // Unticking the T5 encoder leaves only the VAE to download, so afterwards only T5 is still
        // missing.
        dialog.Items[0].IsSelected = false;
        Assert.Equal(1, dialog.SelectedCount);
        await dialog.DownloadSelectedAsync();

        Assert.True(File.Exists(Path.Combine(index.ModelsDir, "VAE", "ae.safetensors")));
        Assert.Equal(["T5-XXL text encoder"], DownloadMissingModelsViewModel.FindMissing(index, model).Select(c => c.DisplayName));
        Assert.Empty(DownloadMissingModelsViewModel.FindMissing(index, ModelPickerDialogViewModel.ToHybrid(index.Models.First())));

        // A file the site lacks: its failed download is shown as an error (by the progress page, which
        // the main window makes at start), and the program goes on.
        App.Services.GetRequiredService<ProgressManagerViewModel>();
        var notifications = App.Services.GetRequiredService<INotificationService>();
        dialog.Items.Clear();
        // A record copy of the first companion, with its download aimed at a file the site does
        // not have.
        dialog.AddItem(missing[0] with { Download = new RemoteResource(new Uri("https://huggingface.co/none/none/resolve/main/gone.safetensors"), SharedFolderType.VAE) });
        await dialog.DownloadSelectedAsync();
        // The failure must surface as a "Download failed" notification whose message starts with
        // the file name.
        await Until(() => notifications.Notifications.Any(n => n.Title == "Download failed" && n.Message.StartsWith("gone.safetensors")));
    }

    [AvaloniaFact]
    public void PromptEditorUnderlinesAnUnknownEmbeddingAndABadWeight()
    {
        // Only goodneg exists among the embeddings, so embedding:missing should be marked.
        Write("Embeddings/goodneg.safetensors"); // a fresh start: nothing has read the models yet
        var card = new PromptCard { DataContext = new PromptCardViewModel(index) };
        var window = new Window { Content = card };
        window.Show();

        // "(dog:1.2)" is a valid weight, while "abc" in "(hat:abc)" is not a number.
        const string prompt = "a cat, (dog:1.2), (hat:abc), embedding:goodneg, embedding:missing";
        card.FindControl<TextEditor>("PromptEditor")!.Text = prompt;

        // Marker offsets are mapped back to substrings of the prompt, so the assert compares text
        // rather than positions.
        var marked = card.MarkerService.TextMarkers.Select(m => prompt.Substring(m.StartOffset, m.Length)).ToList();
        Assert.Equal(["abc", "embedding:missing"], marked);
        // Text typed into the editor must also reach the view model's Prompt.
        Assert.Equal(prompt, ((PromptCardViewModel)card.DataContext).Prompt);
        // An empty weight after the colon gives the single error "Missing weight".
        Assert.Equal("Missing weight", Assert.Single(PromptErrors.Find("(cat:)", [])).Message);
    }

    /// <summary>
    /// The package list makes ComfyUI as its own type; with no package installed the connection help
    /// offers to install it, with one it offers to launch.
    /// </summary>
    [AvaloniaFact]
    public void ComfyUIIsMadeAsItsType_TheConnectionHelpOffersItsInstallWithNoPackage()
    {
        // The factory is given a GitHub client aimed at the fixture's address, and ComfyUI must
        // come back as its own package type.
        Assert.IsType<StabilityMatrix.Core.Models.Packages.ComfyUI>(new StabilityMatrix.Core.Models.Packages.PackageFactory(new GithubApiClient(new HttpClient(), fixture.Client.BaseUrl)).FindPackageByName("ComfyUI"));
        var settings = App.Services.GetRequiredService<ISettingsManager>();

        var none = new InferenceConnectionHelpViewModel(settings, App.Services) { InstalledPackages = [] };
        var one = new InferenceConnectionHelpViewModel(settings, App.Services) { InstalledPackages = [new InstalledPackage { DisplayName = "Sample", PackageName = "hello-webui" }] };

        // With no installed packages the help is in install mode and offers Install; with one
        // package it offers Launch.
        Assert.Equal((true, "Install"), (none.IsInstallMode, none.GetDialog().SecondaryButtonText));
        Assert.Equal((false, "Launch"), (one.IsInstallMode, one.GetDialog().SecondaryButtonText));
    }
}
