/*
 * Drives the setup dialog through its controls. It checks the shown camera and exposure, setting a
 * value and reinitializing. It also checks that a user-set file named in the ini is loaded by OPEN
 * and rewritten by Set.
 */
using System.IO;
using Avaldata.Tf.Net;
using Xunit;

public class SetupTests : HostTest
{
    /// <summary>
    /// Reads a board's camera serial straight from the driver. Board.Get shares one board per
    /// index, so the serial matches what the host sees.
    /// </summary>
    private static string CameraId(uint index)
    {
        var factory = new ITraFactory();
        bool updated = false;
        ITraAcqGrabber grabber = null;
        ITraAcqCamera camera = null;
        // Without this call the board count stays 0, GetGrabber fails and grabber stays null.
        factory.UpdateInterfaceList(5000, ref updated);
        factory.GetGrabber(index, ref grabber);
        grabber.GetFirstCamera(ref camera);
        return camera.ID;
    }

    [Fact]
    public void Dialog_ShowsSetsAndReinitializes()
    {
        Assert.Equal(3, Host.OPEN());
        Host.SetParam(0, "ExpTime", 3000);
        string ch1 = null, exposure = null, ch2 = null;
        bool grabsAfterInit = false;

        RunSetup(form =>
        {
            Click(form, "RadioButtonCh1");
            ch1 = Text(form, "TextBoxIniFile");
            exposure = Text(form, "TextBoxExposure");
            Type(form, "TextBoxExposure", "abc");
            Click(form, "ButtonSet");
            Type(form, "TextBoxExposure", "3500");
            Click(form, "ButtonSet");
            Click(form, "btnInit");
            grabsAfterInit = form.Visible && Host.Grab(0) != null;
            Click(form, "RadioButtonCh2");
            ch2 = Text(form, "TextBoxIniFile");
        });

        Assert.Equal(CameraId(0), ch1);
        Assert.Equal("3000", exposure);
        // Holds only the 3500 entry, because the rejected "abc" raised no ParamChanged.
        Assert.Equal(new[] { "0 ExpTime 3500" }, Changes);
        Assert.True(grabsAfterInit);
        Assert.Equal(CameraId(1), ch2);
        Assert.Equal(3500, Host.GetParam(0, "ExpTime"));
    }

    /// <summary>UserSet keeps the file it finds for the rest of the process, so the files stay until every test has run.</summary>
    [Fact]
    public void UserSet_IsLoadedByOpenAndSavedBySet()
    {
        File.WriteAllText(UserSetFiles.File, "ExposureTime=4321\n");
        // The ini names the user-set file by a bare name, and the file sits beside the exe.
        File.WriteAllText(UserSetFiles.Ini, "[AvalTFConfig]\r\nGrabber=TestUserSet.txt\r\n");

        Assert.Equal(3, Host.OPEN());
        // Both boards took 4321 from the one file.
        Assert.Equal(4321, Host.GetParam(0, "ExpTime"));
        Assert.Equal(4321, Host.GetParam(1, "ExpTime"));

        RunSetup(form =>
        {
            Click(form, "RadioButtonCh1");
            Type(form, "TextBoxExposure", "2468");
            Click(form, "ButtonSet");
        });
        Assert.Contains("ExposureTime=2468", File.ReadAllLines(UserSetFiles.File));
    }
}
