namespace StabilityMatrix.Core.Models;

/// <summary>
/// A category of local models that the user makes, kept in the data folder's model-categories.json.
/// </summary>
public class ModelCategory
{
    public string Name { get; set; } = "";

    /// <summary>
    /// "#RRGGBB".
    /// </summary>
    public string Color { get; set; } = "#808080";

    /// <summary>
    /// The models in the category, by their path below the Models folder.
    /// </summary>
    public List<string> Models { get; set; } = [];
}
