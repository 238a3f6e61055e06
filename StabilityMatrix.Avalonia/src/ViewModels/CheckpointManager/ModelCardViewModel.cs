/*
 * Presents one local model file as a card on the checkpoints page and runs the actions in its
 * menu. Most read-only properties are computed on each read from the LocalModelFile and from the
 * page's shared model index, so archive state and categories live in the index rather than on the
 * card. The page starts LoadAsync for each card it builds, which fills in the thumbnail and the
 * hash status. Most actions that change files or info end with the page's Refresh, which rebuilds
 * every card, so this card object is replaced rather than updated.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using StabilityMatrix.Avalonia.Controls.VendorLabs.Cache;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.ViewModels.Inference;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Models.Database;
using StabilityMatrix.Core.Processes;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointManager;

/// <summary>
/// One local model file as a card of the checkpoints page: its preview, hash, badges and the
/// commands of its menu.
/// </summary>
public partial class ModelCardViewModel(CheckpointsPageViewModel page, LocalModelFile model) : ViewModelBase
{
    /// <summary>
    /// The index belongs to the page, so every card on one page sees the same archive list and
    /// categories.
    /// </summary>
    private IModelIndexService ModelIndex => page.ModelIndex;

    public LocalModelFile Model => model;

    public string FilePath => model.FullPath;

    public string DisplayName => model.DisplayName;

    public bool HasConnectedModelInfo => model.ConnectedModelInfo is not null;

    /// <summary>
    /// Decided by the file extension alone, ignoring case; the file's content is not read.
    /// </summary>
    public bool IsSafetensors => model.FullPath.EndsWith(".safetensors", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Archive state is looked up in the index by the model's relative path and is not stored on
    /// the card.
    /// </summary>
    public bool IsArchived => ModelIndex.ArchivedModels.Contains(model.RelativePath);

    public bool CanRenameModelFile => true;

    /// <summary>
    /// Converting between safetensors and PyTorch's pickle format needs a Python with PyTorch.
    /// </summary>
    public bool CanCompressSafeTensors =>
        ModelFormatConverter.PythonWithTorch is not null
        && ModelFormatConverter.PickleExtensions.Contains(Path.GetExtension(model.FullPath).ToLowerInvariant());

    /// <summary>
    /// A safetensors file can be written back to the pickle format once a Python with PyTorch has
    /// been found.
    /// </summary>
    public bool CanUncompressSafeTensors => ModelFormatConverter.PythonWithTorch is not null && IsSafetensors;

    /// <summary>
    /// The Convert menu item appears when either direction applies.
    /// </summary>
    public bool CanConvertModel => CanCompressSafeTensors || CanUncompressSafeTensors;

    public SharedFolderType ModelType => model.FolderType;

    /// <summary>
    /// The connected info's model type takes precedence; without info, the shared folder type's
    /// enum name is shown.
    /// </summary>
    public string ModelTypeString => model.ConnectedModelInfo?.ModelType ?? model.FolderType.ToString();

    public string? BaseModel => model.ConnectedModelInfo?.BaseModel;

    /// <summary>
    /// Missing info and a missing flag both count as not NSFW.
    /// </summary>
    public bool Nsfw => model.ConnectedModelInfo?.Nsfw == true;

    /// <summary>
    /// Joins the names of every index category that lists this model's relative path, e.g. "Anime,
    /// Style"; when no category lists it, the empty join becomes null.
    /// </summary>
    public string? ModelCategory =>
        string.Join(", ", ModelIndex.Categories.Where(c => c.Models.Contains(model.RelativePath)).Select(c => c.Name))
            is { Length: > 0 } names
            ? names
            : null;

    /// <summary>
    /// Placeholder until LoadAsync replaces it with a hash prefix or the unavailable text.
    /// </summary>
    [ObservableProperty]
    private string displayHashStatus = "Calculating Hash";

    [ObservableProperty]
    private ModelHashes? hashes;

    [ObservableProperty]
    private Bitmap? localPreviewImage;

    [ObservableProperty]
    private bool isSelected;

    [ObservableProperty]
    private bool isUpdateAvailable;

    [ObservableProperty]
    private string? updateCardText;

    /// <summary>
    /// Loads the preview thumbnail and the file's hashes in the background.
    /// </summary>
    public async Task LoadAsync()
    {
        // The preview is awaited before hashing begins, so the thumbnail does not wait on the
        // hash.
        await LoadPreview();
        try
        {
            Hashes = await ModelIndex.GetHashesAsync(model);
            // Shows the first eight characters of the BLAKE3 hash, e.g. "BLAKE3 1a2b3c4d".
            DisplayHashStatus = $"BLAKE3 {Hashes.Blake3[..8]}";
        }
        catch (IOException)
        {
            // Only IOException is handled here; any other failure ends the task, which the page's
            // Refresh starts without awaiting.
            DisplayHashStatus = "Hash unavailable";
        }
    }

    /// <summary>
    /// Decoding runs on a thread-pool thread through Task.Run; a model without a preview path gets
    /// a null image.
    /// </summary>
    private async Task LoadPreview() =>
        LocalPreviewImage = model.PreviewImagePath is { } path
            ? await Task.Run(() => ToBitmap(LocalThumbnailCache.Default.Decode(path, 290)))
            : null;

    /// <summary>
    /// Takes ownership of the SkiaSharp bitmap: any non-null input is disposed before this returns.
    /// </summary>
    private static Bitmap? ToBitmap(SKBitmap? image)
    {
        if (image is null)
            return null;
        // Only RGBA and BGRA 8888 map directly onto an Avalonia pixel format, so any other color
        // type is first copied to BGRA.
        if (image.ColorType is not (SKColorType.Rgba8888 or SKColorType.Bgra8888))
        {
            // The using disposes the original after the copy is made; from here on, image refers
            // to the copy.
            using var decoded = image;
            image = decoded.Copy(SKColorType.Bgra8888);
        }
        // The SKBitmap, whether the original or the copy, is disposed after the Avalonia bitmap
        // has been built from its pixel pointer, size and row stride.
        using (image)
        {
            var format = image.ColorType == SKColorType.Rgba8888 ? PixelFormat.Rgba8888 : PixelFormat.Bgra8888;
            // Unpremultiplied alpha stays unpremultiplied; every other alpha type is passed as
            // premultiplied.
            var alpha = image.AlphaType == SKAlphaType.Unpremul ? AlphaFormat.Unpremul : AlphaFormat.Premul;
            return new Bitmap(format, alpha, image.GetPixels(), new(image.Width, image.Height), new(96, 96), image.RowBytes);
        }
    }

    [RelayCommand]
    private void SelectModel() => IsSelected = !IsSelected;

    [RelayCommand]
    private async Task SetPreviewImage()
    {
        // A single-file picker on the main window, filtered by "*" plus each preview extension.
        var files = await App.MainWindow!.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions
            {
                Title = "Preview image",
                FileTypeFilter = [new("Images") { Patterns = LocalModelFile.PreviewExtensions.Select(e => "*" + e).ToList() }],
            }
        );
        // A cancelled picker, or a file that has no local path, leaves the preview unchanged.
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } image)
            await SetPreviewFrom(image);
    }

    /// <summary>
    /// Makes a copy of the image the model's preview, in place of the one it had.
    /// </summary>
    public async Task SetPreviewFrom(string image)
    {
        // Deletes every sidecar except the connected info file, then copies the image beside the
        // model as name.preview plus the lowercased extension: model.safetensors with cat.PNG
        // gives model.preview.png.
        foreach (var old in model.SidecarPaths.Where(p => !p.EndsWith(ConnectedModelInfo.FileSuffix)))
            File.Delete(old);
        File.Copy(image, Path.ChangeExtension(model.FullPath, ".preview" + Path.GetExtension(image).ToLowerInvariant()));
        // Only this card's thumbnail is reloaded; the page does not rebuild its cards.
        await LoadPreview();
    }

    /// <summary>
    /// Chooses the preview among the program's own images (the inference output folder).
    /// </summary>
    [RelayCommand]
    private async Task SetPreviewImageFromGallery()
    {
        // The gallery is refreshed before the count is checked, so its image list is current.
        var gallery = page.Services.GetRequiredService<ImageFolderCardViewModel>();
        gallery.Refresh();
        if (gallery.LocalImages.Count == 0)
        {
            page.Notify("No images", $"The gallery ({gallery.OutputDir}) has no images yet");
            return;
        }
        // Each thumbnail is decoded on the UI thread as its item template is built.
        var list = new ListBox
        {
            ItemsSource = gallery.LocalImages,
            MaxHeight = 480,
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = new FuncDataTemplate<LocalImageFile>(
                (image, _) => new Image { Width = 120, Height = 120, Source = ToBitmap(LocalThumbnailCache.Default.Decode(image.AbsolutePath, 120)) }
            ),
        };
        var dialog = new FAContentDialog
        {
            Title = "Preview image from the gallery",
            Content = new ScrollViewer { Content = list },
            PrimaryButtonText = "Set Preview",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // The preview changes only when Set Preview is pressed with an image selected.
        if (await dialog.ShowAsync() == FAContentDialogResult.Primary && list.SelectedItem is LocalImageFile chosen)
            await SetPreviewFrom(chosen.AbsolutePath);
    }

    /// <summary>
    /// Edits the model's connected info (a file without any gets one of its own).
    /// </summary>
    [RelayCommand]
    private async Task Edit()
    {
        // The editor copies the current info's fields, or starts empty when the model has no info.
        var editor = new ModelInfoEditor(model.ConnectedModelInfo);
        if (await editor.GetDialog(DisplayName).ShowAsync() == FAContentDialogResult.Primary)
            SaveEdit(editor);
    }

    public void SaveEdit(ModelInfoEditor editor)
    {
        // ToInfo changes the existing info in place, or creates a local one; the result is written
        // beside the model file, and then the page rebuilds every card.
        editor.ToInfo(model.ConnectedModelInfo).SaveBeside(model.FullPath);
        page.Refresh();
    }

    [RelayCommand]
    private async Task ConvertModel()
    {
        // Preselects the other format: a safetensors file starts on .ckpt, any other file on
        // .safetensors; precision starts on its first entry.
        var format = new ComboBox { ItemsSource = new[] { ".safetensors", ".ckpt" }, SelectedIndex = IsSafetensors ? 1 : 0, MinWidth = 240 };
        var precision = new ComboBox { ItemsSource = ModelFormatConverter.Precisions, SelectedIndex = 0, MinWidth = 240 };
        var dialog = new FAContentDialog
        {
            Title = $"Convert {DisplayName}",
            Content = new StackPanel { Spacing = 6, Children = { new TextBlock { Text = "Format" }, format, new TextBlock { Text = "Precision" }, precision } },
            PrimaryButtonText = "Convert",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
        if (await dialog.ShowAsync() == FAContentDialogResult.Primary)
            await ConvertAsync((string)format.SelectedItem!, (string)precision.SelectedItem!);
    }

    [RelayCommand]
    private void ArchiveModel()
    {
        // IsArchived is computed from the index and has no backing field, so the change is
        // announced by hand for bindings to update.
        ModelIndex.SetArchived(model, !IsArchived);
        OnPropertyChanged(nameof(IsArchived));
    }

    /// <summary>
    /// Both shortcuts keep the precision "as is", so only the extension of the target changes.
    /// </summary>
    [RelayCommand]
    private Task CompressSafetensors() => ConvertAsync(".safetensors", "as is");

    [RelayCommand]
    private Task UncompressSafetensors() => ConvertAsync(".ckpt", "as is");

    /// <summary>
    /// Writes the model beside it in the format of the extension ("name.fp16.safetensors" for another precision).
    /// </summary>
    public async Task ConvertAsync(string extension, string precision)
    {
        // "as is" adds nothing, so model.ckpt becomes model.safetensors; a precision such as fp16
        // goes before the extension, giving model.fp16.safetensors.
        var target = Path.ChangeExtension(model.FullPath, (precision == "as is" ? "" : "." + precision) + extension);
        // An existing target is never overwritten; a warning is shown instead.
        if (File.Exists(target))
        {
            page.Notify("Not converted", $"{target} exists already");
            return;
        }
        try
        {
            await ModelFormatConverter.ConvertAsync(model.FullPath, target, precision);
        }
        catch (ProcessException e)
        {
            // A ProcessException becomes a warning and skips the refresh; other exceptions
            // propagate.
            page.Notify("Not converted", e.Message);
            return;
        }
        page.Refresh();
    }

    [RelayCommand]
    private void MoveModel(SharedFolderType type)
    {
        // Keeps the file name and places it in the models folder's subfolder named after the
        // folder type.
        var target = Path.Combine(ModelIndex.ModelsDir, type.ToString(), model.FileName);
        // Moving a file to the folder it is already in does nothing.
        if (target == model.FullPath)
            return;
        // An existing file at the target is not overwritten.
        if (File.Exists(target))
        {
            page.Notify("Not moved", $"{target} exists already");
            return;
        }
        ModelIndex.MoveModel(model, target);
        page.Refresh();
    }

    /// <summary>
    /// With no main window or no clipboard, the command completes without copying.
    /// </summary>
    [RelayCommand]
    private Task CopyPath() => App.MainWindow?.Clipboard?.SetTextAsync(model.FullPath) ?? Task.CompletedTask;

    /// <summary>
    /// Shows the folder of the model file, its info ("Info") or its preview image ("Preview").
    /// </summary>
    [RelayCommand]
    private Task OpenInExplorer(string what)
    {
        // Any value other than Info or Preview opens the folder of the model file itself.
        var file = what switch
        {
            "Info" => ConnectedModelInfo.PathBeside(model.FullPath),
            "Preview" => model.PreviewImagePath,
            _ => model.FullPath,
        };
        // Nothing opens if the chosen path is null, the file is missing, or there is no main
        // window; otherwise the file's folder is launched, not the file.
        return file is not null && File.Exists(file) && App.MainWindow is { } window
            ? window.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(Path.GetDirectoryName(file)!))
            : Task.CompletedTask;
    }

    [RelayCommand]
    private void Duplicate()
    {
        // Starts at the model's own path, so while that file exists the loop runs at least once:
        // model.safetensors becomes model (2).safetensors, or model (3).safetensors if that name
        // is taken.
        var copy = model.FullPath;
        for (var i = 2; File.Exists(copy); i++)
            copy = Path.Combine(Path.GetDirectoryName(model.FullPath)!, $"{Path.GetFileNameWithoutExtension(model.FullPath)} ({i}){Path.GetExtension(model.FullPath)}");
        // Only the model file is copied, not its sidecars.
        File.Copy(model.FullPath, copy);
        page.Refresh();
    }

    [RelayCommand(CanExecute = nameof(CanCheckForUpdate))]
    private async Task CheckForUpdate()
    {
        // A null result means no newer version was found; any other text becomes the update
        // badge's text.
        UpdateCardText = await page.ConnectedModelActions!.FindNewerVersionAsync(model);
        IsUpdateAvailable = UpdateCardText is not null;
        // A finished check that finds no update still notifies the user.
        if (!IsUpdateAvailable)
            page.Notify("No update", $"{DisplayName} is the newest version");
    }

    /// <summary>
    /// Only models with CivitAI as their source, and only once site actions are registered, can be
    /// checked.
    /// </summary>
    private bool CanCheckForUpdate() => model.ConnectedModelInfo?.Source == "CivitAI" && page.ConnectedModelActions is not null;

    /// <summary>
    /// Opens the connected model's page; where no site page is joined, the info saved beside the file.
    /// </summary>
    [RelayCommand]
    private async Task ShowConnectedModelInfo()
    {
        // A model without connected info does nothing.
        if (model.ConnectedModelInfo is not { } info)
            return;
        // CivitAI models open their site page when site actions are registered; any other source,
        // or no registered actions, falls back to a text dialog.
        if (page.ConnectedModelActions is { } actions && info.Source == "CivitAI")
        {
            await actions.ShowConnectedModelAsync(model);
            return;
        }
        // Shows the saved fields one per line; ImportedAt uses the current culture's general short
        // date and time pattern.
        var text = string.Join(
            "\n",
            $"Model: {info.ModelName} ({info.Source} model {info.ModelId})",
            $"Version: {info.VersionName} ({info.VersionId})",
            $"Type: {info.ModelType}",
            $"Base model: {info.BaseModel}",
            $"Trained words: {string.Join(", ", info.TrainedWords)}",
            $"Tags: {string.Join(", ", info.Tags)}",
            $"Imported: {info.ImportedAt:g}"
        );
        await new FAContentDialog
        {
            Title = DisplayName,
            Content = new SelectableTextBlock { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap },
            CloseButtonText = "Close",
        }.ShowAsync();
    }

    /// <summary>
    /// The update button opens the connected model's page, where the newer version is downloaded.
    /// </summary>
    [RelayCommand]
    private Task UpdateModel() => ShowConnectedModelInfo();

    [RelayCommand]
    private void RemoveModel()
    {
        // Deletes only the connected info file beside the model; the model file and its other
        // sidecars stay.
        File.Delete(ConnectedModelInfo.PathBeside(model.FullPath));
        page.Refresh();
    }

    [RelayCommand]
    private async Task RenameModelFile()
    {
        // Starts with the current name without its extension; the extension is kept on rename.
        var box = new TextBox { Text = Path.GetFileNameWithoutExtension(model.FullPath), MinWidth = 320 };
        var dialog = new FAContentDialog
        {
            Title = "Rename model file",
            Content = box,
            PrimaryButtonText = "Rename",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
        // Focuses the text box once the dialog has opened, so the name can be typed straight away.
        dialog.Opened += (_, _) => box.Focus();
        // Cancel or a blank name leaves the file as it is.
        if (await dialog.ShowAsync() != FAContentDialogResult.Primary || string.IsNullOrWhiteSpace(box.Text))
            return;
        // The typed name is trimmed and given the old extension: " new name " for a.safetensors
        // gives new name.safetensors.
        var target = Path.Combine(Path.GetDirectoryName(model.FullPath)!, box.Text.Trim() + Path.GetExtension(model.FullPath));
        if (target == model.FullPath)
            return;
        // The invalid-character check runs on the untrimmed text; either this or an existing
        // target stops the rename with a single warning.
        if (File.Exists(target) || box.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            page.Notify("Not renamed", $"{box.Text} is taken or not a file name");
            return;
        }
        // Renaming goes through the index's MoveModel, the same call used to move a model to
        // another folder.
        ModelIndex.MoveModel(model, target);
        page.Refresh();
    }

    [RelayCommand]
    private async Task Delete()
    {
        // The confirm dialog receives the model file first, then its sidecar paths.
        var confirm = page.Services.GetRequiredService<ConfirmDeleteDialogViewModel>();
        confirm.Title = $"Delete {DisplayName}?";
        confirm.PathsToDelete = model.SidecarPaths.Prepend(model.FullPath).ToList();
        // Deleted runs only after the dialog's primary button is pressed.
        if (await confirm.GetDialog().ShowAsync() == FAContentDialogResult.Primary)
            Deleted();
    }

    /// <summary>
    /// Once its files are deleted, the model drops its archived mark (a file put at its path later is not archived).
    /// </summary>
    public void Deleted()
    {
        ModelIndex.SetArchived(model, false);
        page.Refresh();
    }

    [RelayCommand]
    private async Task ShowSafetensorMetadata()
    {
        var viewModel = page.Services.GetRequiredService<SafetensorMetadataViewModel>();
        viewModel.ModelName = DisplayName;
        try
        {
            // Reads the metadata from the model file itself.
            viewModel.Metadata = await SafetensorMetadata.ParseAsync(model.FullPath);
        }
        catch (Exception e) when (e is IOException or InvalidDataException or System.Text.Json.JsonException)
        {
            // Read, format and JSON errors become a warning and no dialog opens; other exceptions
            // propagate.
            page.Notify("No metadata", $"{model.FileName} could not be read: {e.Message}");
            return;
        }
        var dialog = viewModel.GetDialog();
        // The dialog from GetDialog gets its Close button text before it is shown.
        dialog.CloseButtonText = "Close";
        await dialog.ShowAsync();
    }

    [RelayCommand]
    private async Task ExpandImage()
    {
        // Loads the full preview from its path, without the thumbnail cache, and shows it at most
        // 720 high; a model without a preview does nothing.
        if (model.PreviewImagePath is { } path)
            await new FAContentDialog { Content = new Image { Source = new Bitmap(path), MaxHeight = 720 }, CloseButtonText = "Close" }.ShowAsync();
    }
}
