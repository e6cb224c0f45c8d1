/*
 * Checks that each parameter tag round-trips on channel 1, and that bad channels and tags throw.
 */
using System;
using System.Drawing;
using Xunit;

public class ParamTests : HostTest
{
    [Fact]
    public void EachTag_ReadsBackAsSet()
    {
        Assert.Equal(3, Host.OPEN());
        var values = new (string tag, object value)[]
        {
            ("ExpTime", 1234), ("Gain", 2.5), ("GrabSize", new Size(320, 240)), ("ScanSys", 1), ("ScanSys", 0),
            ("UseEncoder", true), ("UseEncoder", false), ("EncDir", 1), ("EncDir", 0),
        };
        foreach (var (tag, value) in values)
        {
            Host.SetParam(1, tag, value);
            Assert.Equal(value, Host.GetParam(1, tag));
        }
        // Board features outlast the test, so the default 640x480 size is put back.
        Host.SetParam(1, "GrabSize", new Size(640, 480));
    }

    [Fact]
    public void BadChannelOrTag_Throws()
    {
        Assert.Equal(3, Host.OPEN());
        // Assert.Throws wants the exact type. These checks therefore tell a bad channel from an
        // unknown tag, even though ArgumentOutOfRangeException derives from ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => Host.GetParam(2, "ExpTime"));
        Assert.Throws<ArgumentOutOfRangeException>(() => Host.SetParam(-1, "ExpTime", 1));
        Assert.Throws<ArgumentException>(() => Host.GetParam(0, "Exposure"));
        Assert.Throws<ArgumentException>(() => Host.SetParam(0, "Exposure", 1));
    }
}
