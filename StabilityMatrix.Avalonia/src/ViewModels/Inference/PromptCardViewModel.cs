/*
 * Holds a tab's positive and negative prompt text. It checks a prompt against the file names of
 * the embeddings the model index lists for the Embeddings folder, through PromptErrors.Find. The
 * names are fetched again on every check.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using StabilityMatrix.Avalonia.Controls;
using StabilityMatrix.Avalonia.ViewModels.Base;
using StabilityMatrix.Core.Attributes;
using StabilityMatrix.Core.Models;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

[View(typeof(PromptCard))]
public partial class PromptCardViewModel(IModelIndexService modelIndex) : LoadableViewModelBase
{
    /// <summary>
    /// The prompt's faults: embeddings the Embeddings folder lacks, weights that are no number.
    /// </summary>
    public IReadOnlyList<PromptError> FindPromptErrors(string text) =>
        PromptErrors.Find(text, modelIndex.FindByFolderType(SharedFolderType.Embeddings).Select(m => m.FileName).ToList());

    /// <summary>
    /// Both prompts start as empty strings, never null, so text checks can read them directly.
    /// </summary>
    [ObservableProperty]
    private string prompt = "";

    [ObservableProperty]
    private string negativePrompt = "";
}
