using System.ComponentModel;

namespace StabilityMatrix.Core.Models.Api.HuggingFace;

/// <summary>
/// The orders the model search offers; each sorts from the highest value down.
/// </summary>
public enum HuggingFaceSearchSort
{
    [Description("Trending")]
    Trending,

    [Description("Most downloads")]
    Downloads,

    [Description("Most likes")]
    Likes,

    [Description("Recently updated")]
    LastModified,

    [Description("Recently created")]
    CreatedAt
}
