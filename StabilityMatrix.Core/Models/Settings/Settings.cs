namespace StabilityMatrix.Core.Models.Settings;

/// <summary>
/// The settings stored as settings.json in the data folder; each area adds its own members.
/// </summary>
public class Settings;
