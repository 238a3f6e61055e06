// Part of the ComfyUI stand-in: plain single-colour images, written as PNG (several frames: APNG;
// transparent: the colour in the middle half, the background clear).
using System.IO.Compression;
using System.Security.Cryptography;

namespace ComfyUI;

/// <summary>
/// An image of the stand-in: its size and one colour a frame.
/// </summary>
public record Img(int Width, int Height, (byte R, byte G, byte B)[] Frames, bool Transparent = false);

public static class PlainImage
{
    private static readonly uint[] CrcTable = Enumerable.Range(0, 256)
        .Select(n => Enumerable.Range(0, 8).Aggregate((uint)n, (c, _) => (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1))
        .ToArray();

    /// <summary>
    /// An uploaded image: its size from the PNG header (else 512 x 512), its colour from its bytes.
    /// </summary>
    public static Img Read(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var isPng = bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
        int BigEndian(int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        var hash = SHA256.HashData(bytes);
        return new Img(isPng ? BigEndian(16) : 512, isPng ? BigEndian(20) : 512, [(hash[0], hash[1], hash[2])]);
    }

    /// <summary>
    /// A PNG of the given size, one colour a frame; more than one frame makes an animated PNG.
    /// </summary>
    public static byte[] Png(int width, int height, IReadOnlyList<(byte R, byte G, byte B)> frames, int fps, bool transparent = false)
    {
        using var output = new MemoryStream();
        output.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10]);
        Chunk(output, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, (byte)(transparent ? 6 : 2), 0, 0, 0]);
        var sequence = 0;
        if (frames.Count > 1)
            Chunk(output, "acTL", [.. BigEndian(frames.Count), .. BigEndian(0)]);
        for (var i = 0; i < frames.Count; i++)
        {
            if (frames.Count > 1)
                Chunk(output, "fcTL", [.. BigEndian(sequence++), .. BigEndian(width), .. BigEndian(height), .. BigEndian(0), .. BigEndian(0),
                    0, 1, 0, (byte)Math.Max(1, fps), 0, 0]);
            var data = Pixels(width, height, frames[i], transparent);
            Chunk(output, i == 0 ? "IDAT" : "fdAT", i == 0 ? data : [.. BigEndian(sequence++), .. data]);
        }
        Chunk(output, "IEND", []);
        return output.ToArray();
    }

    private static byte[] Pixels(int width, int height, (byte R, byte G, byte B) colour, bool transparent)
    {
        var size = transparent ? 4 : 3;
        var row = new byte[1 + width * size];
        var clear = (byte[])row.Clone();
        for (var x = 0; x < width; x++)
        {
            (row[1 + x * size], row[2 + x * size], row[3 + x * size]) = colour;
            if (transparent)
                row[4 + x * size] = (byte)(Math.Abs(2 * x + 1 - width) < width / 2 ? 255 : 0);
        }
        using var compressed = new MemoryStream();
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest))
            for (var y = 0; y < height; y++)
                zlib.Write(transparent && Math.Abs(2 * y + 1 - height) >= height / 2 ? clear : row);
        return compressed.ToArray();
    }

    private static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];

    private static void Chunk(Stream output, string type, byte[] data)
    {
        byte[] typed = [.. type.Select(c => (byte)c), .. data];
        output.Write(BigEndian(data.Length));
        output.Write(typed);
        var crc = typed.Aggregate(0xFFFFFFFF, (c, b) => CrcTable[(c ^ b) & 0xFF] ^ (c >> 8)) ^ 0xFFFFFFFF;
        output.Write(BigEndian((int)crc));
    }
}
