/*
 * Tests the local models page and its dialogs against a ModelIndexService whose library is a new
 * temp folder for each test instance. Write lays model files, optionally with info saved beside
 * them, under the index's Models folder. Tests then refresh the index or build a page over it and
 * check both view models and files on disk. They cover card listing and hashes, delete, organizing
 * by a path pattern, categories, safetensors header metadata, info edits, previews and archived
 * marks, ckpt/safetensors conversion through a Python with PyTorch, and info lookup on the
 * fixture's Civitai API. A second SettingsManager or index over the same folder shows what was
 * persisted.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels.CheckpointManager;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using StabilityMatrix.Avalonia.Services;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

/// <summary>
/// The local models page and its dialogs, each over a data folder of its own.
/// </summary>
public class LocalModelsTests(ModelSitesFixture fixture) : IClassFixture<ModelSitesFixture>
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test gets its own empty library under
    /// the temp folder.
    /// </summary>
    private readonly ModelIndexService index = NewIndex(Path.Combine(Path.GetTempPath(), "sm-models-" + Guid.NewGuid().ToString("N")));

    /// <summary>
    /// A new client on each use, pointed at the fixture's server.
    /// </summary>
    private CivitApiClient Civit => new(new HttpClient(), fixture.Client.BaseUrl);

    /// <summary>
    /// Another index built here over the same library folder rereads the categories and archived
    /// marks earlier calls saved.
    /// </summary>
    private static ModelIndexService NewIndex(string libraryDir)
    {
        var settings = new SettingsManager();
        settings.SetLibraryDir(libraryDir);
        return new ModelIndexService(settings);
    }

    /// <summary>
    /// Content defaults to "abc". With a baseModel, info named after the file is saved beside it.
    /// Without one the file has no info, which the organizer treats as skipped.
    /// </summary>
    private string Write(string relativePath, string content = "abc", string? baseModel = null)
    {
        var path = Path.Combine(index.ModelsDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        if (baseModel is not null)
            new ConnectedModelInfo { ModelName = Path.GetFileNameWithoutExtension(path), BaseModel = baseModel }.SaveBeside(path);
        return path;
    }

    /// <summary>
    /// Polls up to 300 times, 10 ms apart. Single then throws unless exactly one control of that
    /// type is present.
    /// </summary>
    private static async Task<T> WaitFor<T>(Window window)
        where T : Control
    {
        for (var i = 0; i < 300 && !window.GetVisualDescendants().OfType<T>().Any(); i++)
        {
            await Task.Delay(10);
            window.UpdateLayout();
        }
        return window.GetVisualDescendants().OfType<T>().Single();
    }

    [AvaloniaFact]
    public async Task PageListsModelFilesAsCardsWithHashes_DeleteRemovesOneWithItsPreviewAndArchivedMarkAfterConfirming()
    {
        var checkpoint = Write("StableDiffusion/base.safetensors");
        Write("Lora/style.safetensors", "lora", "SDXL 1.0");
        // A .txt file in a model folder is not a model and gets no card.
        Write("Lora/notes.txt");

        var page = new CheckpointsPageViewModel(index, App.Services);
        var window = new Window { Width = 1280, Height = 900, Content = new CheckpointsPage { DataContext = page } };
        window.Show(); // loading the page reads the Models folders
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(["base", "style"], page.Cards.Select(c => c.DisplayName));
        var card = page.Cards[0];
        Assert.Equal(SharedFolderType.StableDiffusion, card.ModelType);
        Assert.Equal("SDXL 1.0", page.Cards[1].BaseModel);
        // The card holds the index's own model object, so lookups by path or by folder type see
        // the same entry.
        Assert.Same(card.Model, index.FindByPath(checkpoint));
        Assert.Equal(["style"], index.FindByFolderType(SharedFolderType.Lora).Select(m => m.DisplayName));

        await card.LoadAsync();
        // These are the hashes of the three bytes "abc" that Write put into base. The status shows
        // the algorithm and the first eight hex digits of the BLAKE3 hash.
        Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", card.Hashes!.Sha256);
        Assert.Equal("6437B3AC38465133FFB63B75273A8DB548C558465D79DB03FD359C6CD5BD9D85", card.Hashes.Blake3);
        Assert.Equal("BLAKE3 6437B3AC", card.DisplayHashStatus);
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "BLAKE3 6437B3AC");

        // "sty" matches by part of the name, leaving only style.
        page.SearchQuery = "sty";
        Assert.Equal(["style"], page.Cards.Select(c => c.DisplayName));
        page.SearchQuery = null;

        // Delete, as the card's menu asks: the model and the files beside it, permanently, and its archived mark.
        File.WriteAllText(Path.ChangeExtension(checkpoint, ".preview.jpg"), "jpg");
        // Archived first so the test can check that deleting clears the mark.
        card.ArchiveModelCommand.Execute(null);
        // The paths are built as the card menu builds them: the model first, then its sidecars.
        var confirm = new ConfirmDeleteDialogViewModel { PathsToDelete = card.Model.SidecarPaths.Prepend(checkpoint).ToList() };
        var shown = confirm.GetDialog().ShowAsync(window);
        await WaitFor<ConfirmDeleteDialog>(window);
        // Opting out of the recycle bin makes deletion permanent, which is when the
        // cannot-be-undone notice shows.
        confirm.IsRecycleBinOptOutChecked = true;
        Assert.True(confirm.ShowActionCannotBeUndoneNotice);
        confirm.ConfirmDeleteCommand.Execute(null);
        Assert.Equal(FAContentDialogResult.Primary, await shown);
        // The dialog deletes the files. Deleted makes the card drop its archived mark and leave
        // the page.
        card.Deleted();
        Assert.Empty(index.ArchivedModels);
        Assert.False(File.Exists(Path.ChangeExtension(checkpoint, ".preview.jpg")));
        Assert.False(File.Exists(checkpoint));
        Assert.Equal(["style"], page.Cards.Select(c => c.DisplayName));
        window.Close();
    }

    [AvaloniaFact]
    public void OrganizeByPatternMovesReadyFilesWithTheirInfo_ConflictsAndSkippedStay()
    {
        // Setup for each outcome: pixel has info and a preview, so it is ready. The two
        // same.safetensors files share a base model and would land on one target. plain has no
        // info and is skipped. done already sits at its target.
        var ready = Write("Lora/a/pixel.safetensors", baseModel: "SDXL 1.0");
        File.WriteAllText(Path.ChangeExtension(ready, ".preview.png"), "png");
        var clash1 = Write("Lora/b/same.safetensors", baseModel: "Pony");
        var clash2 = Write("Lora/c/same.safetensors", baseModel: "Pony");
        var skipped = Write("Lora/plain.safetensors");
        var unchanged = Write("StableDiffusion/SD 1.5/done.ckpt", baseModel: "SD 1.5");
        index.Refresh();
        // Categories hold relative paths, so moving a model must rewrite its entry.
        index.SaveCategories([new ModelCategory { Name = "Pixel", Models = ["Lora/a/pixel.safetensors"] }]);

        var organizer = new OrganizeModelsDialogViewModel(new ModelOrganizationService(index), index, Civit);
        organizer.OrganizePattern = "{basemodel}/{file_name}";
        // Variable names must match exactly. An unknown one is named in the error.
        Assert.Equal("Unknown variable {basemodel}", organizer.PatternError);
        organizer.OrganizePattern = "../{file_name}";
        // A pattern that climbs out of the models folder is rejected.
        Assert.NotNull(organizer.PatternError);
        organizer.OrganizePattern = "{base_model}/{file_name}";
        Assert.Null(organizer.PatternError);

        Assert.Equal(new OrganizeSummary(1, 2, 1, index.ModelsDir), organizer.Summary);
        var rows = organizer.PreviewItems.ToDictionary(i => i.CurrentPath);
        // Targets stay relative to Models and keep the Lora type folder, with the base model
        // inserted: "{base_model}/{file_name}" gives Lora/SDXL 1.0/pixel.safetensors.
        Assert.Equal("Lora/SDXL 1.0/pixel.safetensors", rows["Lora/a/pixel.safetensors"].TargetPath);
        Assert.Equal(ModelOrganizationPreviewStatus.Conflict, rows["Lora/b/same.safetensors"].Status);
        Assert.Equal(ModelOrganizationPreviewStatus.Skipped, rows["Lora/plain.safetensors"].Status);
        Assert.Equal(ModelOrganizationPreviewStatus.Unchanged, rows["StableDiffusion/SD 1.5/done.ckpt"].Status);
        // Turning off ShowConflict filters the preview rows only. The clashing files are still
        // left in place on Organize.
        organizer.ShowConflict = false;
        Assert.DoesNotContain(organizer.PreviewItems, i => i.Status == ModelOrganizationPreviewStatus.Conflict);

        // The dialog shows a row per file, with its target path.
        var window = new Window { Width = 1000, Height = 900, Content = new OrganizeModelsDialog { DataContext = organizer } };
        window.Show();
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Lora/SDXL 1.0/pixel.safetensors");
        window.Close();

        // Only the ready file moves, and its info file and preview move with it.
        organizer.OrganizeCommand.Execute(null);
        var moved = Path.Combine(index.ModelsDir, "Lora", "SDXL 1.0", "pixel.safetensors");
        Assert.True(File.Exists(moved));
        Assert.True(File.Exists(ConnectedModelInfo.PathBeside(moved)));
        Assert.True(File.Exists(Path.ChangeExtension(moved, ".preview.png")));
        Assert.False(File.Exists(ready));
        Assert.All([clash1, clash2, skipped, unchanged], file => Assert.True(File.Exists(file)));
        // The category entry follows the model to its new path.
        Assert.Equal(["Lora/SDXL 1.0/pixel.safetensors"], index.Categories.Single().Models);
    }

    [AvaloniaFact]
    public void CategoriesAssignedToSelectedModelsAreKeptInTheDataFolder()
    {
        Write("Lora/one.safetensors");
        Write("Lora/two.safetensors");
        index.Refresh();
        var (one, two) = (index.Models[0], index.Models[1]);

        var dialog = new ModelCategoriesDialogViewModel(index);
        dialog.Load([one]);
        dialog.NewCategoryName = "Styles";
        dialog.AddCategoryCommand.Execute(null);
        // A name that differs only in case counts as taken, so only Styles and Unused are added.
        dialog.NewCategoryName = "styles"; // taken, whatever its case
        dialog.AddCategoryCommand.Execute(null);
        dialog.NewCategoryName = "Unused";
        dialog.AddCategoryCommand.Execute(null);
        // Unchecking Unused keeps the selected model out of it, so it is saved empty.
        dialog.Categories[1].IsChecked = false;
        // Dropping Unused onto the first row puts it ahead of Styles, and that order is saved.
        dialog.MoveCategory(dialog.Categories[1], dialog.Categories[0]); // dragged onto the first row
        dialog.Save();

        var settings = new SettingsManager();
        // The library is the parent of the Models folder, so this settings manager rereads what
        // Save wrote.
        settings.SetLibraryDir(Path.GetDirectoryName(index.ModelsDir.FullPath)!);
        var reread = new ModelIndexService(settings);
        reread.Refresh();
        Assert.Equal(["Unused", "Styles"], reread.Categories.Select(c => c.Name));
        Assert.Empty(reread.Categories[0].Models);
        Assert.Equal(["Lora/one.safetensors"], reread.Categories[1].Models);

        // Both selected: one is in Styles, the other not, so its box is indeterminate and Save leaves it.
        dialog = new ModelCategoriesDialogViewModel(reread);
        dialog.Load([one, two]);
        Assert.False(dialog.Categories[0].IsChecked);
        // Null is the indeterminate state of a three-state box. Save leaves such a category's
        // membership as it was.
        Assert.Null(dialog.Categories[1].IsChecked);
        dialog.Categories[0].IsChecked = true;
        // Checking Unused adds both models to it. Deleting Styles removes the category and its
        // list.
        dialog.DeleteCategoryCommand.Execute(dialog.Categories[1]);
        dialog.Save();
        Assert.Equal(["Unused"], reread.Categories.Select(c => c.Name));
        Assert.Equal(["Lora/one.safetensors", "Lora/two.safetensors"], reread.Categories[0].Models);
    }

    [AvaloniaFact]
    public async Task SafetensorMetadataReadFromTheHeader()
    {
        // No Write call ran, so the Models folder is created here.
        index.ModelsDir.Create();
        var path = Path.Combine(index.ModelsDir, "meta.safetensors");
        // Two tag groups. " pixel art" has a leading space and merges with "pixel art": 4 + 6 =
        // 10, ahead of sprite's 9.
        var tags = JsonSerializer.Serialize(new { a = new Dictionary<string, int> { ["pixel art"] = 4, ["sprite"] = 9 }, b = new Dictionary<string, int> { [" pixel art"] = 6 } });
        var header = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { ["__metadata__"] = new Dictionary<string, string> { ["ss_tag_frequency"] = tags, ["ss_network_dim"] = "32" } });
        var length = new byte[8];
        // Safetensors layout: an 8-byte little-endian header length, then that many bytes of JSON
        // header.
        BinaryPrimitives.WriteUInt64LittleEndian(length, (ulong)header.Length);
        File.WriteAllBytes(path, [.. length, .. header]);

        var metadata = (await SafetensorMetadata.ParseAsync(path))!;
        Assert.Equal([new("pixel art", 10), new("sprite", 9)], metadata.TagFrequency!);
        // ss_tag_frequency becomes TagFrequency and is left out of the other metadata, which keeps
        // ss_network_dim.
        Assert.Equal([new("ss_network_dim", "32")], metadata.OtherMetadata);

        // The dialog shows a button per tag.
        var viewModel = new SafetensorMetadataViewModel { ModelName = "meta", Metadata = metadata };
        var window = new Window { Content = new SafetensorMetadataDialog { DataContext = viewModel } };
        window.Show();
        window.UpdateLayout();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "sprite");
        window.Close();

        // A length of 2 followed by "{}" is a valid header with no __metadata__, giving null. Text
        // that is not in the format throws instead.
        File.WriteAllBytes(path, [.. new byte[] { 2, 0, 0, 0, 0, 0, 0, 0 }, .. "{}"u8]);
        Assert.Null(await SafetensorMetadata.ParseAsync(path));
        File.WriteAllBytes(path, Encoding.UTF8.GetBytes("not a safetensors file"));
        await Assert.ThrowsAsync<InvalidDataException>(() => SafetensorMetadata.ParseAsync(path));
    }

    [AvaloniaFact]
    public async Task CardClickSelects_RightClickOpensItsMenu_EditSavesTheInfoTheCardShows()
    {
        var file = Write("Lora/plain.safetensors");
        // The page reads its cards again once the search for a Python with PyTorch ends: not between the clicks.
        await ModelFormatConverter.FindPythonWithTorchAsync();
        var page = new CheckpointsPageViewModel(index, App.Services);
        var window = new Window { Width = 600, Height = 400, Content = new CheckpointsPage { DataContext = page } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();

        // On the image area of a card without preview.
        var at = window.GetVisualDescendants().OfType<StabilityMatrix.Avalonia.Controls.ModelCard>().Single().TranslatePoint(new Point(70, 70), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Assert.True(page.Cards[0].IsSelected);
        window.MouseDown(at, MouseButton.Right);
        window.MouseUp(at, MouseButton.Right);
        // The right click opened the context flyout of some control on the card.
        Assert.Contains(window.GetVisualDescendants().OfType<Control>(), c => c.ContextFlyout is { IsOpen: true });
        window.Close();

        var editor = new ModelInfoEditor(page.Cards[0].Model.ConnectedModelInfo)
        {
            ModelName = "Pixel Style", BaseModel = "SDXL 1.0", TrainedWords = "pixel, sprite ", Nsfw = true,
        };
        page.Cards[0].SaveEdit(editor);
        var card = page.Cards.Single();
        Assert.Equal(("Pixel Style", "SDXL 1.0", true), (card.DisplayName, card.BaseModel, card.Nsfw));
        // The trained words text is split at commas and trimmed: "pixel, sprite " becomes pixel
        // and sprite.
        Assert.Equal(["pixel", "sprite"], ConnectedModelInfo.ReadBeside(file)!.TrainedWords);
        // Info saved from an edit is marked Local.
        Assert.Equal("Local", card.Model.ConnectedModelInfo!.Source);
        Assert.False(card.CheckForUpdateCommand.CanExecute(null)); // no site answers for its own info
    }

    [AvaloniaFact]
    public async Task PreviewFromTheGallery_ArchivedMarkKeptInTheDataFolder()
    {
        var file = Write("StableDiffusion/base.safetensors");
        var page = new CheckpointsPageViewModel(index, App.Services);
        page.Refresh();
        var gallery = App.Services.GetRequiredService<ImageFolderCardViewModel>();
        gallery.OutputDir.Create();
        var image = Path.Combine(gallery.OutputDir, "generated.png");
        // Copies the first PNG from the test data images into the gallery's output folder.
        File.Copy(Directory.EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "data", "civitai", "images"), "*.png").First(), image, true);
        gallery.Refresh();
        Assert.Contains(gallery.LocalImages, i => i.AbsolutePath == image);

        // The preview is saved beside the model under the image's extension.
        await page.Cards[0].SetPreviewFrom(image);
        Assert.True(File.Exists(Path.ChangeExtension(file, ".preview.png")));
        Assert.NotNull(page.Cards[0].LocalPreviewImage);

        page.Cards[0].ArchiveModelCommand.Execute(null);
        Assert.True(page.Cards[0].IsArchived);
        // A separate index over the same library still sees the mark, so it is stored in the data
        // folder.
        var reread = NewIndex(Path.GetDirectoryName(index.ModelsDir.FullPath)!);
        reread.Refresh();
        var again = new CheckpointsPageViewModel(reread, App.Services);
        again.Refresh();
        Assert.True(again.Cards[0].IsArchived);
    }

    [AvaloniaFact]
    public async Task CkptCompressedToSafetensorsAndBack_TensorsEqual()
    {
        // Conversion runs through a Python interpreter that can import torch, so the test needs
        // one installed.
        var python = await ModelFormatConverter.FindPythonWithTorchAsync();
        Assert.NotNull(python); // Debian: python3-torch
        var checkpoint = Write("StableDiffusion/tiny.ckpt");
        var tensors = "{'w': torch.arange(6, dtype=torch.float32).reshape(2, 3), 'n': torch.tensor([1, 2])}";
        (await ProcessRunner.RunAsync(python, ["-c", $"import sys, torch; torch.save({{'state_dict': {tensors}}}, sys.argv[1])", checkpoint])).EnsureSuccess("torch.save");
        var page = new CheckpointsPageViewModel(index, App.Services);
        page.Refresh();
        var card = page.Cards.Single();
        // At first only compression is offered, since the file is a .ckpt.
        Assert.True(card.CanCompressSafeTensors);
        Assert.False(card.CanUncompressSafeTensors);

        await card.CompressSafetensorsCommand.ExecuteAsync(null);
        var safetensors = Path.ChangeExtension(checkpoint, ".safetensors");
        // The .safetensors is written beside the .ckpt, which stays, so both are listed.
        Assert.Equal(["tiny.ckpt", "tiny.safetensors"], page.Cards.Select(c => c.Model.FileName));
        var bytes = File.ReadAllBytes(safetensors);
        var length = (int)BinaryPrimitives.ReadUInt64LittleEndian(bytes);
        var header = JsonDocument.Parse(bytes.AsMemory(8, length)).RootElement;
        Assert.Equal("F32", header.GetProperty("w").GetProperty("dtype").GetString());
        // Data offsets count from the end of the header, so w starts at 8 + length + its first
        // offset. Floats are 4 bytes each, holding arange's 0 to 5.
        var offset = 8 + length + header.GetProperty("w").GetProperty("data_offsets")[0].GetInt32();
        Assert.Equal([0f, 1, 2, 3, 4, 5], Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(bytes, offset + 4 * i)));

        // With the .ckpt gone, only the .safetensors card is left, and it can be uncompressed.
        File.Delete(checkpoint);
        page.Refresh();
        card = page.Cards.Single();
        Assert.True(card.CanUncompressSafeTensors);
        await card.UncompressSafetensorsCommand.ExecuteAsync(null);
        (await ProcessRunner.RunAsync(python, ["-c", $"import sys, torch; t = torch.load(sys.argv[1]); e = {tensors}; assert t.keys() == e.keys() and all(torch.equal(t[k], e[k]) for k in e)", checkpoint])).EnsureSuccess("comparing");

        // Convert Model… to another precision.
        await page.Cards[1].ConvertAsync(".safetensors", "fp16");
        var halves = Path.ChangeExtension(checkpoint, ".fp16.safetensors");
        bytes = File.ReadAllBytes(halves);
        // The converted file's header lists w as F16.
        Assert.Contains("\"w\":{\"dtype\":\"F16\"", Encoding.UTF8.GetString(bytes, 8, (int)BinaryPrimitives.ReadUInt64LittleEndian(bytes)));
    }

    [AvaloniaFact]
    public async Task OrganizeFindsInfoByHashOnCivitAi_OutdatedInfoRefreshed()
    {
        var lora = Path.Combine(index.ModelsDir, "Lora", "found.safetensors");
        Directory.CreateDirectory(Path.GetDirectoryName(lora)!);
        // Downloads the bytes the fixture serves for version 5401, so the file's hash is one its
        // API can find.
        File.WriteAllBytes(lora, await new HttpClient().GetByteArrayAsync(new Uri(fixture.Client.BaseUrl, "api/download/models/5401")));
        var old = Write("StableDiffusion/old.safetensors");
        // Saved info with ids but a stale name and an old import time, so the outdated check flags
        // it.
        new ConnectedModelInfo { ModelId = 4201, VersionId = 5302, ModelName = "renamed since", ImportedAt = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero) }.SaveBeside(old);
        index.Refresh();

        var organizer = new OrganizeModelsDialogViewModel(new ModelOrganizationService(index), index, Civit);
        organizer.OrganizePattern = "{base_model}/{file_name}";
        // found.safetensors has no info, so metadata counts as missing.
        Assert.True(organizer.HasMissingMetadata);
        await organizer.CheckOutdatedMetadataAsync();
        Assert.True(organizer.HasOutdatedMetadata);

        // The lookup by hash writes info beside the file, and the preview target then uses the new
        // base model.
        await organizer.FindMetadataCommand.ExecuteAsync(null);
        var found = ConnectedModelInfo.ReadBeside(lora)!;
        Assert.Equal((4202, 5401, "Sample Style LoRA", "SD 1.5"), (found.ModelId, found.VersionId, found.ModelName, found.BaseModel));
        Assert.Equal("Lora/SD 1.5/found.safetensors", organizer.PreviewItems.Single(i => i.CurrentPath == "Lora/found.safetensors").TargetPath);

        // Refreshes the outdated info from the API, replacing both the name and the base model.
        await organizer.UpdateMetadataCommand.ExecuteAsync(null);
        Assert.Equal(("Sample Checkpoint", "SDXL 1.0"), (ConnectedModelInfo.ReadBeside(old)!.ModelName, ConnectedModelInfo.ReadBeside(old)!.BaseModel));
        Assert.False(organizer.HasOutdatedMetadata);
    }
}
