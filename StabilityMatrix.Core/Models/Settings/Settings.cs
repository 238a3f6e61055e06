using CommunityToolkit.Mvvm.ComponentModel;

namespace StabilityMatrix.Core.Models.Settings;

/// <summary>
/// The settings stored as settings.json in the data folder; each area adds its own members.
/// </summary>
public class Settings : ObservableObject
{
    // Inference settings page
    public bool IsPromptCompletionEnabled { get; set; } = true;

    /// <summary>
    /// File name of the chosen tag list in the Tags folder of the data folder.
    /// </summary>
    public string? TagCompletionCsv { get; set; }

    public bool IsCompletionRemoveUnderscoresEnabled { get; set; } = true;

    public bool FilterExtraNetworksByBaseModel { get; set; } = true;

    public bool IsImageViewerPixelGridEnabled { get; set; } = true;

    public bool IsInferenceImageBrowserUseRecycleBinForDelete { get; set; } = true;

    public string? InferenceOutputImageFileNameFormat { get; set; }

    public bool IsFloatingSearchEnabled { get; set; }

    public bool IsCompactNewTabMenuEnabled { get; set; }

    public int InferenceDimensionStepChange { get; set; } = 64;

    /// <summary>
    /// Favourite image sizes, as "width x height".
    /// </summary>
    public List<string> SavedInferenceDimensions { get; set; } =
        ["512 x 512", "768 x 768", "1024 x 1024", "1216 x 832", "832 x 1216"];

    // Notification settings page

    /// <summary>
    /// How each notification is shown, by <see cref="NotificationKey.Value"/>; a missing key takes
    /// the key's default.
    /// </summary>
    public Dictionary<string, NotificationOption> NotificationOptions { get; set; } = [];

    // Main settings page

    /// <summary>
    /// The culture of the program's texts (e.g. "en-US"); null for the system's.
    /// </summary>
    public string? Language { get; set; }

    public NumberFormatMode NumberFormatMode { get; set; }

    public bool CheckForUpdatesOnStart { get; set; } = true;

    // Account settings page

    /// <summary>
    /// The name of the connected account; null when none is connected.
    /// </summary>
    public string? AccountName { get; set; }
    // Inference

    /// <summary>
    /// The ComfyUI server that inference connects to; unset, the SM_COMFYUI_URL variable or ComfyUI's default.
    /// </summary>
    public string? InferenceComfyUrl { get; set; }

    // Package manager

    public List<InstalledPackage> InstalledPackages { get; set; } = [];

    public Guid? ActiveInstalledPackageId { get; set; }
}
