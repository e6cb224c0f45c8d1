using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>The simulated boards live as long as the process, so every test runs in one collection.</summary>
[CollectionDefinition("Boards")]
public class BoardsCollection : ICollectionFixture<UserSetFiles>
{
}

/// <summary>Removes the settings files that the user-set test writes beside the host's exe, once every test has run.</summary>
public class UserSetFiles : IDisposable
{
    public static readonly string Ini = Application.StartupPath + "\\KBGAgrabber.ini";
    public static readonly string File = Application.StartupPath + "\\TestUserSet.txt";

    public void Dispose()
    {
        System.IO.File.Delete(Ini);
        System.IO.File.Delete(File);
    }
}

/// <summary>A host's side: one plug-in, what it reports, and DISPOSE at the end.</summary>
[Collection("Boards")]
public abstract class HostTest : IDisposable
{
    protected readonly GrabberTransFlyer Host = new GrabberTransFlyer();
    protected readonly List<string> Popups = new List<string>();
    protected readonly List<string> Logs = new List<string>();
    protected readonly List<string> Changes = new List<string>();

    protected HostTest()
    {
        Host.NotifyMessage += (func, message) => { lock (Popups) Popups.Add(func + ": " + message); };
        Host.OnLOG += (func, message) => { lock (Logs) Logs.Add(func + ": " + message); };
        Host.ParamChanged += (channel, tag, value) => Changes.Add($"{channel} {tag} {value}");
    }

    public void Dispose()
    {
        Host.DISPOSE();
        Environment.SetEnvironmentVariable("AVALTF_GRABBERS", null);
    }

    /// <summary>Runs SETUP's dialog, handing it to drive once it is shown, then closes it.</summary>
    protected void RunSetup(Action<Form> drive)
    {
        Exception failure = null;
        EventHandler idle = null;
        idle = (sender, e) =>
        {
            Form form = Application.OpenForms.OfType<BranoTix.FormSetup>().FirstOrDefault();
            if (form == null)
                return;
            Application.Idle -= idle;
            try { drive(form); }
            catch (Exception ex) { failure = ex; }
            finally { form.Close(); }
        };
        Application.Idle += idle;
        Assert.Equal(0, Host.SETUP());
        if (failure != null)
            throw failure;
    }

    protected static string Text(Form form, string name) => form.Controls.Find(name, true)[0].Text;

    protected static void Type(Form form, string name, string text) => form.Controls.Find(name, true)[0].Text = text;

    protected static void Click(Form form, string name)
    {
        Control control = form.Controls.Find(name, true)[0];
        if (control is RadioButton radio)
            radio.PerformClick();
        else
            ((Button)control).PerformClick();
    }
}
