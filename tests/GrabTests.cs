/*
 * Checks grabbing against the pattern the boards write: a single-camera snap, a grab of all
 * cameras, live frames, and failed snaps that must go only to the log. Each test gets a fresh
 * host, but board settings outlast it, so any changed setting is put back.
 */
using System;
using System.Drawing;
using System.Threading;
using Cognex.VisionPro;
using Xunit;

public class GrabTests : HostTest
{
    [Fact]
    public void GrabCamera_ReturnsTheBoardsFrame_AndNullOutOfRange()
    {
        Assert.Equal(3, Host.OPEN());
        Host.SetParam(0, "ExpTime", 10000);
        Host.SetParam(0, "Gain", 1.0);
        var size = (Size)Host.GetParam(0, "GrabSize");

        CogImage8Grey image = Host.Grab(0);

        Assert.Equal(size, new Size(image.Width, image.Height));
        // At this exposure and gain the board writes 32 + ((x + y + phase) & 63).
        int phase = image.GetPixel(0, 0) - 32;
        for (int x = 0; x < image.Width; x++)
            Assert.Equal(32 + ((x + phase) & 63), image.GetPixel(x, 0));
        Assert.Equal(32 + ((1 + phase) & 63), image.GetPixel(0, 1));
        // Out-of-range cameras give null here, whereas GetParam throws for them.
        Assert.Null(Host.Grab(2));
        Assert.Null(Host.Grab(-1));
    }

    [Fact]
    public void GrabAll_FillsEveryImage_OrFailsWithNoCamera()
    {
        // Before OPEN no camera is enabled, so Grab() reports -1.
        Assert.Equal(-1, Host.Grab());

        // A third board has no camera number, so it is left out.
        Environment.SetEnvironmentVariable("AVALTF_GRABBERS", "3");
        Assert.Equal(3, Host.OPEN());
        Assert.Equal(0, Host.Grab());
        Assert.All(Host.CAMERAIMAGE, Assert.NotNull);
    }

    [Fact]
    public void Live_HandsOnFramesUntilStopped()
    {
        Assert.Equal(3, Host.OPEN());
        int frames = 0;
        var came = new ManualResetEventSlim();
        CogImage8Grey last = null;
        Host.LiveImageGrabbed += (index, image) =>
        {
            last = image;
            if (Interlocked.Increment(ref frames) >= 3)
                came.Set();
        };

        Host.StartLive(1);
        Assert.True(came.Wait(3000));
        Host.StopLive(1);
        int stopped = frames;
        // Several of the board's 40 ms waits pass here. No new frame arriving shows that StopLive
        // has ended delivery.
        Thread.Sleep(200);

        Assert.Equal(stopped, frames);
        Assert.Same(last, Host.CAMERAIMAGE[1]);
        Assert.Null(Host.CAMERAIMAGE[0]);
    }

    [Fact]
    public void FailedSnaps_AreLoggedNotPoppedUp_AndTheNextSnapWorks()
    {
        Assert.Equal(3, Host.OPEN());
        var size = (Size)Host.GetParam(0, "GrabSize");
        CogImage8Grey before = Host.Grab(0);
        try
        {
            // A 0x0 frame cannot become an image, so the snap fails and the earlier image stays.
            // The finally block restores the size for later tests.
            Host.SetParam(0, "GrabSize", new Size(0, 0));
            Assert.Same(before, Host.Grab(0));
        }
        finally
        {
            Host.SetParam(0, "GrabSize", size);
        }
        // An exposure longer than the 3 s wait times the snap out.
        Host.SetParam(0, "ExpTime", 3500000);
        Assert.Null(Host.Grab(0));
        Host.SetParam(0, "ExpTime", 10000);
        Assert.NotNull(Host.Grab(0));
        Assert.Equal(2, Logs.Count);
        Assert.StartsWith("Camera0: ", Logs[0]);
        Assert.Equal("Camera0: Snap Timeout", Logs[1]);
        Assert.Empty(Popups);
    }
}
