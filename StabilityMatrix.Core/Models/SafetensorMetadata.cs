using System.Buffers.Binary;
using System.Text.Json;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// The "__metadata__" of a .safetensors file's header: the trained tags (from ss_tag_frequency,
/// summed over its datasets, most frequent first) and the other entries.
/// </summary>
public record SafetensorMetadata(List<SafetensorMetadata.Tag>? TagFrequency, List<SafetensorMetadata.Metadata> OtherMetadata)
{
    public record Tag(string Name, int Frequency);

    public record Metadata(string Name, string Value);

    /// <summary>
    /// Reads the header (an 8-byte little-endian length, then that much JSON); null when it has no metadata.
    /// </summary>
    public static async Task<SafetensorMetadata?> ParseAsync(string path)
    {
        await using var stream = File.OpenRead(path);
        var lengthBytes = new byte[8];
        await stream.ReadExactlyAsync(lengthBytes);
        var length = BinaryPrimitives.ReadUInt64LittleEndian(lengthBytes);
        if (length > (ulong)Math.Min(stream.Length - 8, 100_000_000))
            throw new InvalidDataException($"{Path.GetFileName(path)} is not a safetensors file");
        var header = new byte[length];
        await stream.ReadExactlyAsync(header);

        using var json = JsonDocument.Parse(header);
        if (!json.RootElement.TryGetProperty("__metadata__", out var metadata))
            return null;

        List<Tag>? tags = null;
        var other = new List<Metadata>();
        foreach (var entry in metadata.EnumerateObject())
        {
            var value = entry.Value.ValueKind == JsonValueKind.String ? entry.Value.GetString()! : entry.Value.GetRawText();
            if (entry.Name != "ss_tag_frequency")
            {
                other.Add(new Metadata(entry.Name, value));
                continue;
            }
            var datasets = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, int>>>(value) ?? [];
            tags = datasets
                .SelectMany(dataset => dataset.Value)
                .GroupBy(tag => tag.Key.Trim())
                .Select(group => new Tag(group.Key, group.Sum(tag => tag.Value)))
                .OrderByDescending(tag => tag.Frequency)
                .ToList();
        }
        return new SafetensorMetadata(tags, other);
    }
}
