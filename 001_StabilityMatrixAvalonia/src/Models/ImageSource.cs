using StabilityMatrix.Core.Models.FileInterfaces;

namespace StabilityMatrix.Avalonia.Models;

/// <summary>
/// An image shown by the inference cards: a local file.
/// </summary>
public class ImageSource(FilePath localFile)
{
    public FilePath? LocalFile { get; } = localFile;
}
