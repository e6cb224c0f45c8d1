/*
 * Checks how OPEN reacts to the number of boards and to a board that another host holds. Also
 * checks that CLOSE stops live, releases the boards and clears the camera state.
 */
using System;
using System.Threading;
using Xunit;

public class OpenCloseTests : HostTest
{
    [Fact]
    public void Open_TwoBoards_EnablesBothCameras()
    {
        Assert.Equal(3, Host.OPEN());
        Assert.Equal(new[] { true, true }, Host.CAMERAENABLED);
        Assert.Empty(Popups);
    }

    [Fact]
    public void Open_NoBoard_SaysCameraIsNone()
    {
        // With no boards found, OPEN returns 0 and reports the problem as a pop-up.
        Environment.SetEnvironmentVariable("AVALTF_GRABBERS", "0");
        Assert.Equal(0, Host.OPEN());
        Assert.Equal(new[] { "Grabber.Open: Camera is none." }, Popups);
        Assert.Equal(new[] { false, false }, Host.CAMERAENABLED);
    }

    [Fact]
    public void Open_BoardHeldByAnotherHost_ReportsItAsPopupAndLog_AndKeepsCameraNumbers()
    {
        var first = new GrabberTransFlyer();
        try
        {
            Environment.SetEnvironmentVariable("AVALTF_GRABBERS", "1");
            // This host holds board 0 exclusively until its DISPOSE in the finally block. Later
            // tests need that release because boards live as long as the process.
            Assert.Equal(1, first.OPEN());
            Environment.SetEnvironmentVariable("AVALTF_GRABBERS", null);
            Assert.Equal(2, Host.OPEN());
            // Board 0 is named Grabber 1 in the message. Camera numbers are not shifted: camera 1
            // still opens as channel 1.
            Assert.Contains("Grabber.Open: Error: Open Grabber 1.", Popups);
            Assert.Contains("Grabber.Open: Error: Open Grabber 1.", Logs);
            Assert.Equal(new[] { false, true }, Host.CAMERAENABLED);
            Assert.Null(Host.Grab(0));
            Assert.NotNull(Host.Grab(1));
        }
        finally
        {
            first.DISPOSE();
        }
    }

    [Fact]
    public void Close_StopsLiveReleasesBoardsAndClearsState()
    {
        Assert.Equal(3, Host.OPEN());
        Assert.Equal(0, Host.Grab());
        int live = 0;
        Host.LiveImageGrabbed += (index, image) => Interlocked.Increment(ref live);
        Host.StartLive(0);

        Assert.Equal(0, Host.CLOSE());
        int afterClose = live;
        // No live frames arrive after CLOSE, and a second CLOSE still returns 0.
        Thread.Sleep(200);
        Assert.Equal(afterClose, live);
        Assert.Equal(new[] { false, false }, Host.CAMERAENABLED);
        Assert.All(Host.CAMERAIMAGE, Assert.Null);
        Assert.Equal(0, Host.CLOSE());

        var next = new GrabberTransFlyer();
        try
        {
            // A new host can open both boards, which shows that CLOSE gave up their holders.
            Assert.Equal(3, next.OPEN());
        }
        finally
        {
            next.DISPOSE();
        }
    }
}
