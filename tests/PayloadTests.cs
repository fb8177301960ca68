using Installer;
using Xunit;

namespace Tests;

public class PayloadTests
{
    [Fact]
    public void InstallerCarriesTheHostAndPluginsAndUnpacksTheHostAsAnExecutable()
    {
        // The installer must carry the host executable and each plugin library, but not
        // dotNET.exe.
        Assert.True(Utility.IsFileInResources("SpeedRunner.exe"));
        Assert.True(Utility.IsFileInResources("TaskTracker.dll"));
        Assert.True(Utility.IsFileInResources("VehicleTripCalc.dll"));
        Assert.True(Utility.IsFileInResources("YearClock.dll"));
        Assert.False(Utility.IsFileInResources("dotNET.exe"));

        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        try
        {
            Utility.UnpackGZip(path, Utility.GetFile("SpeedRunner.exe"));
            // Every Windows executable starts with the bytes MZ, so this shows the gzip data was
            // unpacked, not copied.
            Assert.Equal("MZ"u8.ToArray(), File.ReadAllBytes(path)[..2]);
        }
        finally
        {
            // Deleting in finally removes the temp file even when an assertion fails.
            File.Delete(path);
        }
    }
}
