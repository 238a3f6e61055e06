/*
 * Holds editable copies of a model's connected info fields, builds the edit dialog bound to them,
 * and writes them back. The constructor copies the info once, with null giving empty fields; the
 * dialog's two-way bindings change these properties, and ToInfo turns blank text into null and
 * comma lists into arrays.
 */
using Avalonia.Controls;
using Avalonia.Data;
using FluentAvalonia.UI.Controls;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointManager;

/// <summary>
/// The fields of a model's connected info that the card and the model picker show, as the Edit
/// Model dialog edits them (trigger words and tags separated by commas).
/// </summary>
public class ModelInfoEditor(ConnectedModelInfo? info)
{
    public string? ModelName { get; set; } = info?.ModelName;
    public string? VersionName { get; set; } = info?.VersionName;
    public string? ModelType { get; set; } = info?.ModelType;
    public string? BaseModel { get; set; } = info?.BaseModel;
    /// <summary>
    /// Lists become one comma-separated string, so ["a", "b"] shows as "a, b".
    /// </summary>
    public string? TrainedWords { get; set; } = info is null ? null : string.Join(", ", info.TrainedWords);
    public string? Tags { get; set; } = info is null ? null : string.Join(", ", info.Tags);
    public bool Nsfw { get; set; } = info?.Nsfw == true;

    public FAContentDialog GetDialog(string title)
    {
        // DataContext is this editor, so each binding below resolves its property name against it.
        var fields = new StackPanel { Spacing = 4, MinWidth = 360, DataContext = this };
        foreach (var (label, property) in new[]
                 {
                     ("Name", nameof(ModelName)), ("Version name", nameof(VersionName)), ("Model type", nameof(ModelType)),
                     ("Base model", nameof(BaseModel)), ("Trigger words", nameof(TrainedWords)), ("Tags", nameof(Tags)),
                 })
        {
            fields.Children.Add(new TextBlock { Text = label });
            // Two-way bindings write typed text back into these properties, which ToInfo reads
            // after Save.
            fields.Children.Add(new TextBox { [!TextBox.TextProperty] = new Binding(property) { Mode = BindingMode.TwoWay } });
        }
        fields.Children.Add(new CheckBox { Content = "NSFW", [!CheckBox.IsCheckedProperty] = new Binding(nameof(Nsfw)) { Mode = BindingMode.TwoWay } });
        return new FAContentDialog
        {
            Title = $"Edit {title}",
            Content = fields,
            PrimaryButtonText = "Save",
            CloseButtonText = "Cancel",
            DefaultButton = FAContentDialogButton.Primary,
        };
    }

    /// <summary>
    /// The info with these fields; a file without info gets a local one.
    /// </summary>
    public ConnectedModelInfo ToInfo(ConnectedModelInfo? existing)
    {
        // Existing info is changed in place and returned; only a model without info gets a new
        // object with Source "Local" and the current time.
        var edited = existing ?? new ConnectedModelInfo { Source = "Local", ImportedAt = DateTimeOffset.Now };
        edited.ModelName = Blank(ModelName);
        edited.VersionName = Blank(VersionName);
        edited.ModelType = Blank(ModelType);
        edited.BaseModel = Blank(BaseModel);
        edited.TrainedWords = Split(TrainedWords);
        edited.Tags = Split(Tags);
        edited.Nsfw = Nsfw;
        return edited;
    }

    /// <summary>
    /// Whitespace-only text becomes null; any other text is trimmed.
    /// </summary>
    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Splits on commas, trims each part and drops empty ones: " a, ,b " gives ["a", "b"], and null
    /// gives an empty array.
    /// </summary>
    private static string[] Split(string? text) =>
        (text ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
}
