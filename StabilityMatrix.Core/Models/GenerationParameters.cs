using System.Buffers.Binary;
using System.IO.Hashing;
using System.Text;
using System.Text.Json;

namespace StabilityMatrix.Core.Models;

/// <summary>
/// The settings an image was generated with, kept in the PNG as a "parameters" text chunk (JSON).
/// </summary>
public record GenerationParameters
{
    private const string Keyword = "parameters";

    public string? PositivePrompt { get; init; }
    public string? NegativePrompt { get; init; }
    public long Seed { get; init; }
    public int Steps { get; init; }
    public double CfgScale { get; init; }
    public string? Sampler { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public string? ModelName { get; init; }
    public string? ModelHash { get; init; }

    /// <summary>
    /// The PNG with these parameters as its text chunk, before its end chunk.
    /// </summary>
    public byte[] WriteToPng(byte[] png)
    {
        var end = png.Length - 12;
        if (end < 8 || Encoding.ASCII.GetString(png, end + 4, 4) != "IEND")
            return png;
        var data = Encoding.Latin1.GetBytes(Keyword + "\0" + JsonSerializer.Serialize(this));
        var chunk = new byte[12 + data.Length];
        BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
        Encoding.ASCII.GetBytes("tEXt").CopyTo(chunk, 4);
        data.CopyTo(chunk, 8);
        BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32.HashToUInt32(chunk.AsSpan(4, 4 + data.Length)));
        return [.. png.AsSpan(0, end), .. chunk, .. png.AsSpan(end)];
    }

    /// <summary>
    /// The parameters of a PNG file, or null when it has none (or is no PNG).
    /// </summary>
    public static GenerationParameters? ReadFromPng(string path)
    {
        try
        {
            var png = File.ReadAllBytes(path);
            for (var at = 8; at + 12 <= png.Length; )
            {
                var length = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(at));
                if (Encoding.ASCII.GetString(png, at + 4, 4) == "tEXt")
                {
                    var text = Encoding.Latin1.GetString(png, at + 8, length);
                    if (text.StartsWith(Keyword + "\0"))
                        return JsonSerializer.Deserialize<GenerationParameters>(text[(Keyword.Length + 1)..]);
                }
                at += 12 + length;
            }
        }
        catch (Exception e) when (e is IOException or JsonException or ArgumentException) { }
        return null;
    }
}
