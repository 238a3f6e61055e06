using System.Buffers.Binary;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using ComfyUI;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.Models.Inference;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;
using static StabilityMatrix.Tests.Wait;

namespace StabilityMatrix.Tests;

/// <summary>
/// The ComfyUI stand-in over a data folder with one checkpoint, one upscaler, a Flux diffusion model
/// with its text encoders and VAE, an IP-Adapter and a CLIP vision model.
/// </summary>
public sealed class ComfyFixture : IAsyncLifetime
{
    private WebApplication app = null!;

    public string Address { get; private set; } = "";

    public async ValueTask InitializeAsync()
    {
        var dataDir = Directory.CreateTempSubdirectory("sm-tests-comfy").FullName;
        foreach (var file in new[]
                 {
                     "StableDiffusion/sample.safetensors", "ESRGAN/4x-Sample.pth", "DiffusionModels/flux1-dev.safetensors", "TextEncoders/clip_l.safetensors",
                     "TextEncoders/t5xxl_fp8_e4m3fn_scaled.safetensors", "VAE/ae.safetensors", "IpAdapter/ip-adapter_sd15.safetensors", "ClipVision/clip_vision_h.safetensors",
                 })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dataDir, "Models", file))!);
            File.WriteAllText(Path.Combine(dataDir, "Models", file), "weights");
        }
        app = ComfyServer.Create(["--urls", "http://127.0.0.1:0", "--data", dataDir]);
        await app.StartAsync();
        Address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}

public class InferenceTests(ComfyFixture fixture) : IClassFixture<ComfyFixture>
{
    private static readonly string SourceImage = Path.Combine(Path.GetTempPath(), "sm-tests-source.png");

    private async Task<InferenceViewModel> ConnectedPage()
    {
        App.Services.GetRequiredService<ISettingsManager>().Transaction(s => s.InferenceComfyUrl = fixture.Address);
        var page = App.Services.GetRequiredService<InferenceViewModel>();
        await page.ClientManager.ConnectAsync();
        if (!File.Exists(SourceImage))
            File.WriteAllBytes(SourceImage, PlainImage.Png(40, 30, [(10, 20, 30)], 0));
        return page;
    }

    /// <summary>
    /// Each tab generates against the stand-in: its output shows in the gallery, lies in the output
    /// folder and has the size the tab asked for.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(InferenceProjectType.ImageToImage, 40, 30)]
    [InlineData(InferenceProjectType.Upscale, 160, 120)]
    [InlineData(InferenceProjectType.TextToVideo, 64, 48)]
    [InlineData(InferenceProjectType.ImageToVideo, 64, 48)]
    public async Task EachTab_GeneratesAnOutputIntoTheGalleryAndTheOutputFolder(InferenceProjectType type, int width, int height)
    {
        var page = await ConnectedPage();
        var tab = page.AddTab(type);
        foreach (var card in tab.StackCardViewModel.Cards.OfType<SamplerCardViewModel>())
            (card.SelectedDimension, card.Steps) = ("64 x 48", 3); // a favourite size sets both boxes
        if (tab.GetType().GetProperty(nameof(InferenceImageToImageViewModel.SelectImageCardViewModel))?.GetValue(tab) is SelectImageCardViewModel select)
            select.ImagePath = SourceImage;

        await tab.GenerateImageCommand.ExecuteAsync(null);

        var output = Assert.Single(tab.ImageGalleryCardViewModel.ImageSources).LocalFile!;
        Assert.Equal(tab.ImageFolderCardViewModel.OutputDir.FullPath, output.Directory?.FullPath);
        Assert.Contains(tab.ImageFolderCardViewModel.LocalImages, image => image.AbsolutePath == output.FullPath);
        var png = File.ReadAllBytes(output.FullPath);
        Assert.Equal((width, height), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        page.CloseTabCommand.Execute(tab);
    }

    /// <summary>
    /// An output keeps the settings it was made with; the image folder card deletes it from the folder
    /// and its list.
    /// </summary>
    [AvaloniaFact]
    public async Task ImageFolderCard_ListsOutputsWithTheirSettings_DeleteRemovesTheFile()
    {
        var page = await ConnectedPage();
        // Deleted for good: the tests leave the home folder's trash alone.
        App.Services.GetRequiredService<ISettingsManager>().Transaction(s => s.IsInferenceImageBrowserUseRecycleBinForDelete = false);
        var tab = (InferenceImageToImageViewModel)page.AddTab(InferenceProjectType.ImageToImage);
        tab.SelectImageCardViewModel.ImagePath = SourceImage;
        tab.PromptCardViewModel.Prompt = "a red barn";
        await tab.GenerateImageCommand.ExecuteAsync(null);
        var folder = tab.ImageFolderCardViewModel;
        var image = folder.LocalImages.Single(i => i.AbsolutePath == tab.ImageGalleryCardViewModel.ImageSources[0].LocalFile!.FullPath);

        Assert.Equal("a red barn", image.GenerationParameters?.PositivePrompt);
        Assert.Equal(tab.SeedCardViewModel.Seed, image.GenerationParameters?.Seed);
        await folder.ImageClickCommand.ExecuteAsync(image);
        await folder.ImageDeleteCommand.ExecuteAsync(image);
        Assert.False(File.Exists(image.AbsolutePath));
        Assert.DoesNotContain(image, folder.LocalImages);
    }

    /// <summary>
    /// Two queued projects run one after the other; one whose model the server lacks is marked
    /// Failed; the queue file holds them as a fresh service reads it.
    /// </summary>
    [AvaloniaFact]
    public async Task Queue_RunsProjectsInOrder_MarksAFailingOneFailed_AndItsFileRoundTrips()
    {
        var page = await ConnectedPage();
        var queue = page.PromptQueue;
        queue.ClearFinished();
        var first = (InferenceTextToVideoViewModel)page.AddTab(InferenceProjectType.TextToVideo);
        (first.SamplerCardViewModel.Width, first.SamplerCardViewModel.Height, first.SamplerCardViewModel.Steps) = (32, 32, 5);
        first.AddToQueueCommand.Execute(null);
        first.ModelCardViewModel.SelectedModelName = "missing.safetensors";
        first.AddToQueueCommand.Execute(null);
        var second = (InferenceImageUpscaleViewModel)page.AddTab(InferenceProjectType.Upscale);
        second.SelectImageCardViewModel.ImagePath = SourceImage;
        second.AddToQueueCommand.Execute(null);

        var items = queue.Items.ToList();
        var started = new List<PromptQueueItem>();
        queue.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IPromptQueueService.CurrentItem) && queue.CurrentItem is { } item)
                started.Add(item);
        };
        queue.StartProcessing();
        await Until(() => !queue.IsProcessing && items.All(i => i.Status != PromptQueueItemStatus.Pending));

        Assert.Equal(items, started);
        Assert.Equal([PromptQueueItemStatus.Completed, PromptQueueItemStatus.Failed, PromptQueueItemStatus.Completed], items.Select(i => i.Status));
        Assert.Contains("missing.safetensors", items[1].ErrorMessage);
        Assert.All([items[0], items[2]], item => Assert.True(File.Exists(Assert.Single(item.OutputImagePaths))));
        // The tabs' own galleries stay as they were: each item ran in a fresh scope.
        Assert.Empty(first.ImageGalleryCardViewModel.ImageSources);

        var settingsManager = App.Services.GetRequiredService<ISettingsManager>();
        await Until(() => File.Exists(settingsManager.LibraryDir.JoinFile("prompt-queue.json")) && File.ReadAllText(settingsManager.LibraryDir.JoinFile("prompt-queue.json")).Contains(Path.GetFileName(items[2].OutputImagePaths[0])));
        using var reloaded = new PromptQueueService(settingsManager, App.Services.GetRequiredService<IServiceManager<ViewModelBase>>(), page.ClientManager, App.Services.GetRequiredService<INotificationService>());
        await Until(() => reloaded.Items.Count == 3);
        Assert.Equal(items.Select(i => (i.Id, i.Status, i.ProjectType)), reloaded.Items.Select(i => (i.Id, i.Status, i.ProjectType)));
        Assert.Equal(32, reloaded.Items[0].Project.State!["SamplerCardViewModel"]!["Width"]!.GetValue<int>());
    }

    /// <summary>
    /// The queue panel's Up moves a pending item before the one above it, and so it runs first.
    /// </summary>
    [AvaloniaFact]
    public async Task Queue_AnItemMovedUpRunsFirst()
    {
        var page = await ConnectedPage();
        var queue = page.PromptQueue;
        page.ClearPendingQueueItemsCommand.Execute(null);
        page.ClearFinishedQueueItemsCommand.Execute(null);
        var tab = (InferenceTextToVideoViewModel)page.AddTab(InferenceProjectType.TextToVideo);
        (tab.SamplerCardViewModel.Width, tab.SamplerCardViewModel.Height, tab.SamplerCardViewModel.Steps) = (32, 32, 2);
        tab.AddToQueueCommand.Execute(null);
        tab.AddToQueueCommand.Execute(null);
        var items = queue.Items.ToList();
        var started = new List<PromptQueueItem>();
        queue.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IPromptQueueService.CurrentItem) && queue.CurrentItem is { } item)
                started.Add(item);
        };

        page.MoveQueueItemUpCommand.Execute(items[1]);
        queue.StartProcessing();
        await Until(() => !queue.IsProcessing && items.All(i => i.Status != PromptQueueItemStatus.Pending));

        Assert.Equal([items[1], items[0]], started);
    }

    /// <summary>
    /// The new tab picker lists the four project types; a card's button picks its type and closes it.
    /// </summary>
    [AvaloniaFact]
    public async Task ProjectTypePicker_CardPicksItsTypeAndCloses()
    {
        var picker = App.Services.GetRequiredService<InferenceProjectTypePickerViewModel>();
        var window = new Window { Width = 1280, Height = 900 };
        window.Show();
        var shown = picker.GetDialog().ShowAsync(window);
        await Until(() => { window.UpdateLayout(); return window.GetVisualDescendants().OfType<InferenceProjectTypePickerDialog>().Any(); });

        var cards = window.GetVisualDescendants().OfType<Button>().Where(b => b.DataContext is InferenceProjectTypeInfo).ToList();
        Assert.Equal(Enum.GetValues<InferenceProjectType>(), cards.Select(b => ((InferenceProjectTypeInfo)b.DataContext!).ProjectType));
        cards[2].Command!.Execute(cards[2].CommandParameter);

        Assert.Equal(FAContentDialogResult.Primary, await shown);
        Assert.Equal(InferenceProjectType.TextToVideo, picker.SelectedProjectType);
        window.Close();
    }

    /// <summary>
    /// A tab's project saves to a file and opens again as a new tab of its type with its settings.
    /// </summary>
    [AvaloniaFact]
    public async Task Project_SavedToAFile_OpensAsANewTabWithItsSettings()
    {
        var page = await ConnectedPage();
        var tab = (InferenceImageToImageViewModel)page.AddTab(InferenceProjectType.ImageToImage);
        tab.PromptCardViewModel.Prompt = "a lighthouse";
        tab.SeedCardViewModel.Seed = 1234;
        tab.SelectImageCardViewModel.ImagePath = SourceImage;
        var file = Path.Combine(Path.GetTempPath(), $"sm-tests-{Guid.NewGuid():N}.smproj");

        page.SaveProject(tab, file);
        var opened = Assert.IsType<InferenceImageToImageViewModel>(page.OpenProject(file));

        Assert.NotSame(tab, opened);
        Assert.Same(opened, page.SelectedTab);
        Assert.Equal("a lighthouse", opened.PromptCardViewModel.Prompt);
        Assert.Equal(1234, opened.SeedCardViewModel.Seed);
        Assert.Equal(SourceImage, opened.SelectImageCardViewModel.ImagePath);
        Assert.Equal(0.7, opened.SamplerCardViewModel.DenoiseStrength);
    }

    /// <summary>
    /// Generating while not connected offers the connection help instead of failing; cancelled, the
    /// tab stays as it was.
    /// </summary>
    [AvaloniaFact]
    public async Task Generate_WhileDisconnected_OpensTheConnectionHelp()
    {
        var page = await ConnectedPage();
        await page.ClientManager.CloseAsync();
        var tab = new HelpRecordingTab(App.Services);

        await tab.GenerateImageCommand.ExecuteAsync(null);

        Assert.Equal(1, tab.HelpShown);
        Assert.False(page.ClientManager.IsConnected);
        Assert.Empty(tab.ImageGalleryCardViewModel.ImageSources);
    }

    /// <summary>
    /// A diffusion model loads with the loaders its workflow profile names (not as a checkpoint), and
    /// the stand-in's image comes back. The card keeps a picked model that the server has not listed yet.
    /// </summary>
    [AvaloniaFact]
    public async Task DiffusionModel_LoadsWithItsProfilesLoaders_AndItsImageComesBack()
    {
        var page = await ConnectedPage();
        var tab = SmallRecordingTab();
        var window = new Window { Content = new StackCard { DataContext = tab.StackCardViewModel } };
        window.Show();
        tab.ModelCardViewModel.SelectedModelName = "unlisted.safetensors";
        Assert.Equal("unlisted.safetensors", window.GetVisualDescendants().OfType<ComboBox>().First().SelectedItem);
        Assert.Equal("unlisted.safetensors", tab.ModelCardViewModel.SelectedModelName);
        window.Close();
        tab.ModelCardViewModel.SelectedModelName = "flux1-dev.safetensors";
        await tab.GenerateImageCommand.ExecuteAsync(null);

        Assert.Single(tab.ImageGalleryCardViewModel.ImageSources);
        Assert.Contains("flux1-dev.safetensors", tab.ModelCardViewModel.Models);
        Assert.DoesNotContain(tab.Nodes, n => n.Type == "CheckpointLoaderSimple");
        Assert.Equal("flux1-dev.safetensors", tab.Input("UNETLoader", "unet_name"));
        Assert.Equal<string?>(["clip_l.safetensors", "t5xxl_fp8_e4m3fn_scaled.safetensors", "flux"],
            new[] { "clip_name1", "clip_name2", "type" }.Select(name => tab.Input("DualCLIPLoader", name)));
        Assert.Equal("ae.safetensors", tab.Input("VAELoader", "vae_name"));
    }

    /// <summary>
    /// The generate bar draws the seed button (a click keeps the seed it shows; the seed card's box
    /// shows the same) and the hires fix button, which adds a second pass over the upscaled latent: a larger image.
    /// </summary>
    [AvaloniaFact]
    public async Task GenerateBar_SeedButtonKeepsTheSeed_HiresFixGivesTheLargerImage()
    {
        await ConnectedPage();
        var tab = SmallRecordingTab();
        tab.SeedCardViewModel.Seed = 2436399285;
        var window = new Window
        {
            Content = new StackPanel
            {
                Children =
                {
                    new GenerateButtonBar { ShowCurrentSeedButton = true, ShowHiresFixButton = true, DataContext = tab },
                    new StackCard { DataContext = tab.StackCardViewModel },
                },
            },
        };
        window.Show();
        var seedButton = window.GetVisualDescendants().OfType<Button>().Single(b => b.Name == "CurrentSeedButton");
        seedButton.Command!.Execute(null);
        window.UpdateLayout();
        Assert.Contains(seedButton.GetVisualDescendants().OfType<TextBlock>(), t => t.IsEffectivelyVisible && t.Text == "Seed: 2436399285");
        Assert.Contains(window.GetVisualDescendants().OfType<TextBox>(), t => t.Text == "2436399285");
        window.GetVisualDescendants().OfType<ToggleSplitButton>().Single(b => b.Name == "HiresFixButton").IsChecked = true;
        tab.HiresFixScale = 2;

        await tab.GenerateImageCommand.ExecuteAsync(null);

        Assert.Equal(2436399285, tab.SeedCardViewModel.Seed);
        Assert.Equal(2, tab.Nodes.Count(n => n.Type == "KSampler"));
        var png = File.ReadAllBytes(Assert.Single(tab.ImageGalleryCardViewModel.ImageSources).LocalFile!.FullPath);
        Assert.Equal((64, 64), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        window.Close();
    }

    /// <summary>
    /// Generate keeps its place whatever the seed button shows, so a click on it after typing a seed lands.
    /// </summary>
    [AvaloniaFact]
    public async Task ImageToImage_GenerateKeepsItsPlaceWhenTheSeedButtonsTextChanges()
    {
        var tab = (InferenceImageToImageViewModel)(await ConnectedPage()).AddTab(InferenceProjectType.ImageToImage);
        tab.SeedCardViewModel.IsRandomizeEnabled = false;
        var window = new Window { Width = 1200, Height = 800, Content = new StabilityMatrix.Avalonia.Views.Inference.InferenceImageToImageView { DataContext = tab } };
        window.Show();
        await Until(() => window.GetVisualDescendants().OfType<Button>().Any(b => b.Content as string == "Generate"), window);
        var generate = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Generate");
        var bounds = new List<Rect?>();
        foreach (var seed in new long[] { 0, 3161114398, 7 })
        {
            tab.SeedCardViewModel.Seed = seed;
            window.UpdateLayout();
            bounds.Add(generate.TranslatePoint(default, window) is { } at ? new Rect(at, generate.Bounds.Size) : null);
        }
        Assert.All(bounds, b => Assert.Equal(bounds[0], b));
        window.Close();
    }

    /// <summary>
    /// A server that goes away is noticed: the page shows not connected, and Generate then offers
    /// the connection help.
    /// </summary>
    [AvaloniaFact]
    public async Task StoppedServer_IsNoticed_GenerateOffersTheConnectionHelp()
    {
        var server = ComfyServer.Create(["--urls", "http://127.0.0.1:0", "--data", Directory.CreateTempSubdirectory("sm-tests-comfy").FullName]);
        await server.StartAsync();
        var page = await ConnectedPage();
        await page.ClientManager.CloseAsync();
        App.Services.GetRequiredService<ISettingsManager>().Transaction(s => s.InferenceComfyUrl = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First());
        await page.ClientManager.ConnectAsync();

        await server.StopAsync(new CancellationToken(true));
        await server.DisposeAsync();
        await Until(() => !page.ClientManager.IsConnected);

        var tab = new HelpRecordingTab(App.Services);
        await tab.GenerateImageCommand.ExecuteAsync(null);
        Assert.Equal(1, tab.HelpShown);
    }

    /// <summary>
    /// Image to image twice in a row: the pane shows each new output, whose saved parameters have the
    /// size it made (the source image's), not the hidden sampler size.
    /// </summary>
    [AvaloniaFact]
    public async Task ImageToImage_PaneShowsEachNewOutput_SavedWithTheSizeItMade()
    {
        var page = await ConnectedPage();
        var tab = (InferenceImageToImageViewModel)page.AddTab(InferenceProjectType.ImageToImage);
        tab.SelectImageCardViewModel.ImagePath = SourceImage;
        var window = new Window { Width = 600, Height = 600, Content = new ImageGalleryCard { DataContext = tab.ImageGalleryCardViewModel } };
        window.Show();

        for (var i = 0; i < 2; i++)
        {
            await tab.GenerateImageCommand.ExecuteAsync(null);
            var output = tab.ImageGalleryCardViewModel.SelectedImage;
            await Until(() => window.GetVisualDescendants().OfType<AdvancedImageBox>().Select(b => b.DataContext).ToList() is [var shown] && shown == output, window);
        }
        var saved = GenerationParameters.ReadFromPng(tab.ImageGalleryCardViewModel.SelectedImage!.LocalFile!.FullPath)!;
        Assert.Equal((40, 30), (saved.Width, saved.Height));
        window.Close();
    }

    /// <summary>
    /// The IP-Adapter card's settings reach its node, and at full weight its reference image's colour
    /// is the output's; LayerDiffuse's mode reaches its nodes and the output's background is clear.
    /// </summary>
    [AvaloniaFact]
    public async Task IPAdapterAndLayerDiffuseCards_ReachTheGraphAndTheOutput()
    {
        await ConnectedPage();
        var tab = SmallRecordingTab();
        tab.IPAdapterCardViewModel.SelectImageCardViewModel.ImagePath = SourceImage;
        tab.IPAdapterCardViewModel.StartAt = 0.25;
        tab.LayerDiffuseCardViewModel.SelectedMode = StabilityMatrix.Core.Models.Inference.LayerDiffuseMode.GenerateForegroundWithTransparencySDXL;

        await tab.GenerateImageCommand.ExecuteAsync(null);

        Assert.Equal<string?>(["1", "0.25", "ip-adapter_sd15.safetensors", "clip_vision_h.safetensors"],
            [tab.Input("IPAdapterAdvanced", "weight"), tab.Input("IPAdapterAdvanced", "start_at"),
             tab.Input("IPAdapterModelLoader", "ipadapter_file"), tab.Input("CLIPVisionLoader", "clip_name")]);
        Assert.Equal("SDXL, Conv Injection", tab.Input("LayeredDiffusionApply", "config"));
        Assert.Equal("SDXL", tab.Input("LayeredDiffusionDecodeRGBA", "sd_version"));
        using var output = SkiaSharp.SKBitmap.Decode(Assert.Single(tab.ImageGalleryCardViewModel.ImageSources).LocalFile!.FullPath);
        var reference = System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(SourceImage));
        Assert.Equal(new SkiaSharp.SKColor(reference[0], reference[1], reference[2]), output.GetPixel(16, 16));
        Assert.Equal(0, output.GetPixel(0, 0).Alpha);
    }

    private static GraphRecordingTab SmallRecordingTab()
    {
        var tab = new GraphRecordingTab(App.Services);
        (tab.SamplerCardViewModel.Width, tab.SamplerCardViewModel.Height, tab.SamplerCardViewModel.Steps) = (32, 32, 2);
        tab.VideoOutputSettingsCardViewModel.Frames = 1;
        return tab;
    }

    /// <summary>
    /// A text to video tab that keeps the graph it queued.
    /// </summary>
    private class GraphRecordingTab(IServiceProvider services) : InferenceTextToVideoViewModel(services)
    {
        public List<(string Type, System.Text.Json.Nodes.JsonObject Inputs)> Nodes { get; } = [];

        public string? Input(string type, string name) => Nodes.Single(n => n.Type == type).Inputs[name]?.ToString();

        protected override async Task<StabilityMatrix.Core.Models.GenerationParameters> BuildPromptAsync(
            StabilityMatrix.Core.Inference.ComfyGraph graph, StabilityMatrix.Core.Inference.ComfyClient client, CancellationToken cancellationToken)
        {
            var parameters = await base.BuildPromptAsync(graph, client, cancellationToken);
            Nodes.AddRange(graph.Nodes.Select(n => (n.Value!["class_type"]!.GetValue<string>(), n.Value["inputs"]!.AsObject())));
            return parameters;
        }
    }

    /// <summary>
    /// A tab whose connection help (a dialog over the main window, which headless tests have not)
    /// is counted and cancelled.
    /// </summary>
    private class HelpRecordingTab(IServiceProvider services) : InferenceTextToVideoViewModel(services)
    {
        public int HelpShown { get; private set; }

        protected override Task<bool> ShowConnectionHelpAsync()
        {
            HelpShown++;
            return Task.FromResult(false);
        }
    }
}
