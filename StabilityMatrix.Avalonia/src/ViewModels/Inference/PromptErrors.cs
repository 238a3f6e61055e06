/*
 * Finds faults in a prompt in two regex passes. One pass flags embedding references whose name
 * matches none of the known embedding files. The other flags "(text:weight)" groups whose weight
 * does not parse as a number. Each fault carries its offset and length in the prompt. The results
 * are merged and sorted by position.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace StabilityMatrix.Avalonia.ViewModels.Inference;

/// <summary>
/// A fault in a prompt: where it is, and what.
/// </summary>
public record PromptError(int Offset, int Length, string Message);

public static partial class PromptErrors
{
    /// <summary>
    /// Captures the name after "embedding:" up to whitespace, a comma or a parenthesis, ignoring
    /// case: "embedding:Foo.pt, cat" captures "Foo.pt".
    /// </summary>
    [GeneratedRegex(@"embedding:([^\s,()]+)", RegexOptions.IgnoreCase)]
    private static partial Regex EmbeddingRegex();

    /// <summary>
    /// Matches only innermost parentheses. Because group 2 allows no colon, the weight is the text
    /// after the last colon: "(a:b:1.2)" gives "1.2", and "(cat:)" gives an empty weight.
    /// </summary>
    [GeneratedRegex(@"\(([^()]*):([^():]*)\)")]
    private static partial Regex WeightRegex();

    /// <summary>
    /// Embeddings that are not among the given names (with or without extension), and
    /// "(text:weight)" weights that are no number.
    /// </summary>
    public static IReadOnlyList<PromptError> Find(string prompt, IReadOnlyCollection<string> embeddingNames)
    {
        var errors = new List<PromptError>();
        foreach (Match match in EmbeddingRegex().Matches(prompt))
        {
            var name = match.Groups[1].Value;
            // A name is known if it equals a file name or a file name without its extension,
            // ignoring case, so "foo" and "foo.pt" both match "foo.pt".
            if (!embeddingNames.Any(e => string.Equals(e, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(e), name, StringComparison.OrdinalIgnoreCase)))
                errors.Add(new PromptError(match.Index, match.Length, $"Unknown embedding: {name}"));
        }
        foreach (Match match in WeightRegex().Matches(prompt))
        {
            var weight = match.Groups[2];
            // The invariant culture makes "1.2" parse regardless of the system locale. Surrounding
            // spaces are trimmed, so "( cat : 1.2 )" is accepted.
            if (!double.TryParse(weight.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                errors.Add(
                    weight.Length > 0
                        ? new PromptError(weight.Index, weight.Length, $"Invalid weight: '{weight.Value}'")
                        : new PromptError(weight.Index - 1, 1, "Missing weight")
                );
        }
        // The two passes each run in prompt order. Sorting merges them so the faults are listed by
        // position.
        return errors.OrderBy(e => e.Offset).ToList();
    }
}
