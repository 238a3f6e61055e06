namespace StabilityMatrix.Core.Models.Api.HuggingFace;

/// <summary>
/// One page of a model search, and where the next one is (null on the last page).
/// </summary>
public record HuggingFaceSearchPage(IReadOnlyList<HuggingFaceModel> Items, Uri? NextPageUrl)
{
    public bool HasNextPage => NextPageUrl is not null;
}
