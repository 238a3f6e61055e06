/*
 * Checks that NativeFileOperations moves a file into the freedesktop.org home trash, with
 * XDG_DATA_HOME pointed at a temporary folder so the user's own trash is untouched.
 */
using StabilityMatrix.Native;

namespace StabilityMatrix.Tests;

public class RecycleBinTests
{
    [Fact]
    public void MoveToRecycleBin_OnLinux_MovesTheFileIntoTheHomeTrashWithItsInfo()
    {
        Assert.SkipUnless(OperatingSystem.IsLinux(), "the freedesktop.org trash is Linux's");
        var dataHome = Directory.CreateTempSubdirectory("sm-tests-xdg").FullName;
        var file = Path.Combine(dataHome, "image 1.png");
        File.WriteAllText(file, "png");
        var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // XDG_DATA_HOME decides where the home trash lives, here dataHome/Trash; the finally block
        // restores the previous value even if the move throws.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            NativeFileOperations.MoveFileToRecycleBin(file);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        }

        Assert.False(File.Exists(file));
        Assert.Equal("png", File.ReadAllText(Path.Combine(dataHome, "Trash", "files", "image 1.png")));
        // The .trashinfo Path is URL-encoded, so the space in the name appears as %20.
        Assert.Contains("Path=" + dataHome + "/image%201.png", File.ReadAllText(Path.Combine(dataHome, "Trash", "info", "image 1.png.trashinfo")));
    }
}
