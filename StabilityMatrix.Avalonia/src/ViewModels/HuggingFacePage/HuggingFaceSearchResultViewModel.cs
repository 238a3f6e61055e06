/*
 * Wraps one model from a Hugging Face search as a card. The repository link comes from the site
 * address and the model id, and the counts are shortened. Select passes the id to the callback
 * that opens the repository's files.
 */
using CommunityToolkit.Mvvm.Input;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Models.Api.HuggingFace;

namespace StabilityMatrix.Avalonia.ViewModels.HuggingFacePage;

/// <summary>
/// A card of the search results; selecting it opens the repository's files.
/// </summary>
public partial class HuggingFaceSearchResultViewModel(HuggingFaceModel model, Uri siteUrl, Func<string, Task> openRepo)
    : ViewModelBase
{
    public string Id => model.Id;

    public string Name => model.Name;

    public string? Author => model.Author;

    public bool HasAuthor => !string.IsNullOrEmpty(model.Author);

    public string? PipelineTag => model.PipelineTag;

    public bool HasPipelineTag => !string.IsNullOrEmpty(model.PipelineTag);

    public string? LibraryName => model.LibraryName;

    /// <summary>
    /// Built once at construction. The id is resolved relative to siteUrl, so siteUrl needs a
    /// trailing slash to keep its last path segment.
    /// </summary>
    public string Url { get; } = new Uri(siteUrl, model.Id).ToString();

    public string LastModifiedText => model.LastModified is { } date ? $"Updated {date:yyyy-MM-dd}" : "";

    public string DownloadsText => Abbreviate(model.Downloads);

    public string LikesText => Abbreviate(model.Likes);

    [RelayCommand]
    private Task Select() => openRepo(model.Id);

    /// <summary>
    /// One decimal place, dropped when it is zero: 1_240_000 gives "1.2M", 2_000 gives "2K", and
    /// 999 stays "999".
    /// </summary>
    private static string Abbreviate(long count) =>
        count switch
        {
            >= 1_000_000 => $"{count / 1e6:0.#}M",
            >= 1_000 => $"{count / 1e3:0.#}K",
            _ => count.ToString()
        };
}
