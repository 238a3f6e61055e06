/*
 * Drives the installed-workflows page in a headless window over JSON files written under the
 * library's Workflows folder. Each file becomes a card grouped by folder. The page reads the
 * folder when it is shown, so the files are written before Show. The test then filters by
 * category, nesting and search, edits metadata through the dialog, and deletes a file. Each step
 * relies on the state the previous one left: the selected category, the nesting flag and the saved
 * name.
 */
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using Microsoft.Extensions.DependencyInjection;
using StabilityMatrix.Avalonia;
using StabilityMatrix.Avalonia.ViewModels;
using StabilityMatrix.Avalonia.ViewModels.Dialogs;
using StabilityMatrix.Avalonia.Views.Dialogs;
using StabilityMatrix.Avalonia.Views;
using StabilityMatrix.Core.Services;

namespace StabilityMatrix.Tests;

public class InstalledWorkflowsTests
{
    /// <summary>
    /// Resolved on each use, so it follows whatever library folder the shared settings point at
    /// when the test runs.
    /// </summary>
    private static string WorkflowsDir => Path.Combine(App.Services.GetRequiredService<ISettingsManager>().LibraryDir, "Workflows");

    /// <summary>
    /// Creates missing parent folders so paths like Upscale/… work, and returns the full path so
    /// the file can be read or checked later.
    /// </summary>
    private static string Write(string relativePath, string json)
    {
        var path = Path.Combine(WorkflowsDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>
    /// Names come from extra.info.name when the JSON has one, otherwise from the file name without
    /// extension, as "upscale-4x" shows.
    /// </summary>
    private static string[] Names(InstalledWorkflowsViewModel viewModel) =>
        viewModel.DisplayedWorkflows.Select(w => w.Workflow.Name!).ToArray();

    [AvaloniaFact]
    public async Task WorkflowFilesShowAsCardsByFolder_SearchFilters_EditSavesIntoTheFile_DeleteRemovesIt()
    {
        var portrait = Write(
            "portrait.json",
            """{"nodes":[],"extra":{"info":{"name":"Portrait","author":{"username":"alice"}}}}"""
        );
        var upscale = Write(Path.Combine("Upscale", "upscale-4x.json"), """{"nodes":[]}""");
        // This file is not valid JSON and gets no card. The root count of 2 covers only the two
        // readable files.
        Write("notes.json", "not json");

        var viewModel = App.Services.GetRequiredService<InstalledWorkflowsViewModel>();
        var window = new Window { Width = 1280, Height = 900, Content = new InstalledWorkflowsPage { DataContext = viewModel } };
        window.Show(); // loading the page reads the folder
        // Draining the dispatcher lets the load started by Show finish before anything is
        // asserted.
        Dispatcher.UIThread.RunJobs();

        // The root folder shows its own workflows; its subfolder is a category holding the other.
        Assert.True(viewModel.ShowFolders);
        var root = Assert.Single(viewModel.Categories);
        // The root counts its subfolder's workflow too. Without nested workflows, only its own
        // Portrait is displayed.
        Assert.Equal(2, root.Count);
        var category = Assert.Single(root.Children);
        Assert.Equal(("Upscale", 1), (category.Name, category.Count));
        Assert.Equal(["Portrait"], Names(viewModel));
        window.UpdateLayout();
        // The author's username from extra.info is rendered on the card.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "alice");

        viewModel.SelectedCategory = category;
        Assert.Equal(["upscale-4x"], Names(viewModel));
        // Nesting is turned on while the root is selected, so both files show.
        viewModel.SelectedCategory = root;
        viewModel.ShowNestedWorkflows = true;
        Assert.Equal(["Portrait", "upscale-4x"], Names(viewModel));
        // An upper-case query still finds the "alice" author, so search ignores case and covers
        // the author field.
        viewModel.SearchQuery = "ALICE";
        Assert.Equal(["Portrait"], Names(viewModel));
        viewModel.SearchQuery = null;

        // Edit metadata (as the card menu opens it): the dialog's fields, saved, land in the file's extra.info; the rest stays.
        var editor = App.Services.GetRequiredService<WorkflowMetadataEditorViewModel>();
        // Index 1 is upscale-4x because nesting is still on after the search was cleared.
        editor.InstalledWorkflow = viewModel.DisplayedWorkflows[1];
        var shown = editor.GetDialog().ShowAsync(window);
        // Polls up to 300 times, 10 ms apart, because ShowAsync adds the dialog to the visual tree
        // later.
        for (var i = 0; i < 300 && !window.GetVisualDescendants().OfType<WorkflowMetadataEditorDialog>().Any(); i++)
        {
            await Task.Delay(10);
            window.UpdateLayout();
        }
        var boxes = window.GetVisualDescendants().OfType<WorkflowMetadataEditorDialog>().Single().GetVisualDescendants().OfType<TextBox>().ToList();
        // The first box is the name, filled from the file name because this file has no
        // extra.info.
        Assert.Equal("upscale-4x", boxes[0].Text);
        boxes[0].Text = "Upscale 4x";
        boxes[1].Text = "Doubles twice";
        editor.OnPrimaryButtonClick();
        Assert.Equal(FAContentDialogResult.Primary, await shown);
        // Closing with Primary does not write the file; Save does. Refresh then rereads the folder
        // so the new name appears.
        editor.Save();
        viewModel.RefreshCommand.Execute(null);
        var saved = JsonNode.Parse(File.ReadAllText(upscale))!;
        Assert.Equal("Upscale 4x", (string?)saved["extra"]!["info"]!["name"]);
        Assert.Equal("Doubles twice", (string?)saved["extra"]!["info"]!["description"]);
        // The nodes array is still there, so saving merges into the existing JSON instead of
        // replacing it.
        Assert.NotNull(saved["nodes"]);
        Assert.Equal(["Portrait", "Upscale 4x"], Names(viewModel));

        // Index 0 is Portrait. Deleting removes both the file and its card, with no confirmation
        // step.
        viewModel.DeleteCommand.Execute(viewModel.DisplayedWorkflows[0]);
        Assert.False(File.Exists(portrait));
        Assert.Equal(["Upscale 4x"], Names(viewModel));
        window.Close();
    }
}
