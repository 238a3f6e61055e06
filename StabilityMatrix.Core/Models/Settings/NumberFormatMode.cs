using System.ComponentModel.DataAnnotations;

namespace StabilityMatrix.Core.Models.Settings;

/// <summary>
/// Which culture formats numbers, dates and sizes.
/// </summary>
public enum NumberFormatMode
{
    [Display(Name = "System default")]
    Default,

    [Display(Name = "Language")]
    CurrentCulture,

    [Display(Name = "Invariant")]
    InvariantCulture,
}
