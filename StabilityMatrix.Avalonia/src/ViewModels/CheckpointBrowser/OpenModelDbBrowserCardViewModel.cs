using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models.Api.OpenModelsDb;

namespace StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;

/// <summary>
/// One model's card in the OpenModelDB browser: thumbnail, name, scale and architecture, tags.
/// </summary>
public class OpenModelDbBrowserCardViewModel
{
    public OpenModelDbBrowserCardViewModel(
        OpenModelDbModel model,
        OpenModelDbApiClient client,
        IReadOnlyDictionary<string, OpenModelDbTag> tags,
        IReadOnlyDictionary<string, OpenModelDbArchitecture> architectures
    )
    {
        Model = model;
        Url = client.GetModelPageUrl(model.Id).AbsoluteUri;
        ThumbnailUri = (model.Thumbnail ?? model.Images.FirstOrDefault())?.PreviewUrl;
        var architecture =
            model.Architecture is { } id && architectures.TryGetValue(id, out var known) ? known.Name : model.Architecture;
        ModelType = $"{model.Scale}x {architecture}";
        ModelTypeUrl = model.Architecture is { } arch ? client.GetArchitectureUrl(arch).AbsoluteUri : null;
        // A tag missing from the tag list shows by its id.
        Tags = model.Tags.Select(tag => tags.TryGetValue(tag, out var found) ? found : new OpenModelDbTag { TagName = tag }).ToList();
    }

    public OpenModelDbModel Model { get; }

    /// <summary>
    /// The model's page on the site.
    /// </summary>
    public string Url { get; }

    public Uri? ThumbnailUri { get; }

    /// <summary>
    /// Scale and architecture, e.g. "4x ESRGAN".
    /// </summary>
    public string ModelType { get; }

    /// <summary>
    /// The site's list of the models of this architecture.
    /// </summary>
    public string? ModelTypeUrl { get; }

    public IReadOnlyList<OpenModelDbTag> Tags { get; }

    /// <summary>
    /// Whether the query is in the model's name or id, its type or one of its tags.
    /// </summary>
    public bool Matches(string query) =>
        new[] { Model.Name, Model.Id, ModelType }
            .Concat(Tags.Select(tag => tag.TagName))
            .Any(text => text.Contains(query, StringComparison.OrdinalIgnoreCase));
}
