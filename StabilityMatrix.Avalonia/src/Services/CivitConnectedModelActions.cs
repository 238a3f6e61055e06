using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia.ViewModels.CheckpointBrowser;
using StabilityMatrix.Core.Api;
using StabilityMatrix.Core.Models;

namespace StabilityMatrix.Avalonia.Services;

/// <summary>
/// A local model's CivitAI model: its details page, and its newer versions (the site lists the newest first).
/// </summary>
public class CivitConnectedModelActions(IServiceProvider services, CivitApiClient client) : IConnectedModelActions
{
    public Task ShowConnectedModelAsync(LocalModelFile model)
    {
        if (model.ConnectedModelInfo is { } info)
            services.GetRequiredService<CivitDetailsPageViewModel>().Open(info.ModelId, info.VersionId);
        return Task.CompletedTask;
    }

    public async Task<string?> FindNewerVersionAsync(LocalModelFile model)
    {
        if (model.ConnectedModelInfo is not { Source: "CivitAI" } info)
            return null;
        var newest = (await client.GetModelAsync(info.ModelId)).ModelVersions.FirstOrDefault();
        return newest is null || newest.Id == info.VersionId ? null : newest.Name;
    }
}
