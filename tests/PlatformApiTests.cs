using System.Runtime.InteropServices;
using Xunit;

namespace Tests;

public class PlatformApiTests
{
    [Fact]
    public void MarginsMarshalInTheNativeOrderLeftRightTopBottom()
    {
        string[] nativeOrder = { "Left", "Right", "Top", "Bottom" };
        // Both Margins copies need four 4-byte fields in this order; moving a field changes its
        // offset.
        Assert.Equal(new[] { 0, 4, 8, 12 }, nativeOrder.Select(field => (int)Marshal.OffsetOf<Installer.DORLADOR.PlatformApi.Margins>(field)));
        Assert.Equal(new[] { 0, 4, 8, 12 }, nativeOrder.Select(field => (int)Marshal.OffsetOf<Installer.PlatformApi.Margins>(field)));
    }
}
