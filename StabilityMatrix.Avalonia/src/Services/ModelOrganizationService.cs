using StabilityMatrix.Avalonia.Models.CheckpointOrganizer;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// Moves local model files by a naming pattern such as "{base_model}/{file_name}": each file goes to
/// that path (plus its extension) inside its own type folder (Models/Lora/...), with the files beside it.
/// </summary>
public class ModelOrganizationService(IModelIndexService modelIndex)
{
    private static readonly Dictionary<string, (string Description, Func<LocalModelFile, string?> Value)> Variables =
        new()
        {
            ["{file_name}"] = ("The file's name without its extension", m => Path.GetFileNameWithoutExtension(m.FullPath)),
            ["{model_name}"] = ("The connected model's name", m => m.ConnectedModelInfo?.ModelName),
            ["{version_name}"] = ("The connected model version's name", m => m.ConnectedModelInfo?.VersionName),
            ["{base_model}"] = ("The base model, e.g. SDXL 1.0", m => m.ConnectedModelInfo?.BaseModel),
            ["{model_type}"] = ("The connected model's type, e.g. LORA", m => m.ConnectedModelInfo?.ModelType),
            ["{source}"] = ("The site the model came from", m => m.ConnectedModelInfo?.Source),
        };

    public IReadOnlyList<ModelOrganizationVariable> FormatVariables { get; } =
        Variables.Select(v => new ModelOrganizationVariable(v.Key, v.Value.Description)).ToList();

    /// <summary>
    /// What is wrong with the pattern, or null when it can be used.
    /// </summary>
    public static string? ValidatePattern(string pattern)
    {
        var unknown = System.Text.RegularExpressions.Regex.Matches(pattern, @"\{[^}]*\}")
            .Select(m => m.Value)
            .FirstOrDefault(v => !Variables.ContainsKey(v));
        if (unknown is not null)
            return $"Unknown variable {unknown}";
        if (Path.IsPathRooted(pattern) || pattern.Split('/', '\\').Any(part => part is "" or "." or ".."))
            return "The pattern is a path of folder names below the model's type folder, e.g. {base_model}/{file_name}";
        return null;
    }

    /// <summary>
    /// Where each local model would go; a pattern error gives no items.
    /// </summary>
    public IReadOnlyList<ModelOrganizationPreviewItem> Preview(string pattern)
    {
        if (ValidatePattern(pattern) is not null)
            return [];
        var items = modelIndex.Models.Select(model => PreviewOne(model, pattern)).ToList();
        var taken = items
            .Where(i => i.Status == ModelOrganizationPreviewStatus.Ready)
            .GroupBy(i => i.TargetPath!, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .ToHashSet();
        return items
            .Select(i =>
                taken.Contains(i)
                    ? new ModelOrganizationPreviewItem
                    {
                        Model = i.Model,
                        Status = ModelOrganizationPreviewStatus.Conflict,
                        TargetPath = i.TargetPath,
                        Note = "Another file goes to the same path",
                    }
                    : i
            )
            .OrderBy(i => i.Status)
            .ThenBy(i => i.CurrentPath, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private ModelOrganizationPreviewItem PreviewOne(LocalModelFile model, string pattern)
    {
        var missing = Variables.Where(v => pattern.Contains(v.Key) && string.IsNullOrWhiteSpace(v.Value.Value(model))).Select(v => v.Key).ToList();
        if (missing.Count > 0)
            return new()
            {
                Model = model,
                Status = ModelOrganizationPreviewStatus.Skipped,
                Note = $"No value for {string.Join(", ", missing)}: the file has no connected model info",
            };
        var invalid = Path.GetInvalidFileNameChars();
        var relative = Variables.Aggregate(
            pattern,
            (text, v) =>
                text.Replace(v.Key, string.Concat((v.Value.Value(model) ?? "").Trim().Select(c => invalid.Contains(c) ? '_' : c)))
        );
        var target = $"{model.FolderType}/{relative.Replace('\\', '/')}{Path.GetExtension(model.FullPath)}";
        var status =
            target == model.RelativePath ? ModelOrganizationPreviewStatus.Unchanged
            : File.Exists(Path.Combine(modelIndex.ModelsDir, target)) ? ModelOrganizationPreviewStatus.Conflict
            : ModelOrganizationPreviewStatus.Ready;
        return new()
        {
            Model = model,
            Status = status,
            TargetPath = target,
            Note = status == ModelOrganizationPreviewStatus.Conflict ? "A file is there already" : null,
        };
    }

    /// <summary>
    /// Moves the ready files (with the files beside them); returns how many moved.
    /// </summary>
    public int Organize(IEnumerable<ModelOrganizationPreviewItem> items)
    {
        var moved = 0;
        foreach (var item in items.Where(i => i.Status == ModelOrganizationPreviewStatus.Ready))
        {
            modelIndex.MoveModel(item.Model, Path.Combine(modelIndex.ModelsDir, item.TargetPath!));
            moved++;
        }
        modelIndex.Refresh();
        return moved;
    }
}
