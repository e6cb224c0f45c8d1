/*
 * Drives a GrabberTransFlyer through the InterfaceGrabber contract the way a host would. It
 * subscribes to every reported event and opens the boards. It grabs one image per camera and
 * prints the image's size and mean grey level. It then runs live on each enabled camera for about
 * a second and counts the frames. Finally it shows the setup dialog, prints each enabled camera's
 * exposure and disposes. CAMERAENABLED is read only after OPEN, and it decides which channels get
 * the live, StopLive and GetParam calls.
 */
using System;
using System.Threading;
using Cognex.VisionPro;

/// <summary>
/// Does a host program's part: loads the plug-in through its contract, calls each job and prints
/// what comes back.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Adds every pixel into a long and divides as a double. An image with no root is 0x0, so 0.0 /
    /// 0 gives NaN instead of throwing.
    /// </summary>
    private static double Mean(CogImage8Grey image)
    {
        long sum = 0;
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
                sum += image.GetPixel(x, y);
        return (double)sum / (image.Width * image.Height);
    }

    /// <summary>
    /// SETUP opens a Windows Forms dialog, which needs a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        var grabber = new GrabberTransFlyer();
        BranoTix.InterfaceGrabber host = grabber;
        // Holds one counter per camera index, for indices 0 and 1. Each is bumped with Interlocked
        // because the handler may run off the main thread.
        var live = new int[2];
        host.NotifyMessage += (func, message) => Console.WriteLine($"NotifyMessage: {func}: {message}");
        host.OnLOG += (func, message) => Console.WriteLine($"OnLOG: {func}: {message}");
        host.ParamChanged += (channel, tag, value) => Console.WriteLine($"ParamChanged: ch {channel} {tag} = {value}");
        host.LiveImageGrabbed += (index, image) => Interlocked.Increment(ref live[index]);

        int flags = host.OPEN();
        Console.WriteLine($"OPEN: flags {flags}, CAMERAENABLED {string.Join(", ", grabber.CAMERAENABLED)}");

        Console.WriteLine($"Grab(): {grabber.Grab()}");
        for (int i = 0; i < grabber.CAMERAIMAGE.Length; i++)
        {
            CogImage8Grey image = grabber.CAMERAIMAGE[i];
            Console.WriteLine(image == null ? $"camera {i}: no image"
                : $"camera {i}: {image.Width}x{image.Height}, mean {Mean(image):F1}");
        }

        for (int i = 0; i < grabber.CAMERAENABLED.Length; i++)
            if (grabber.CAMERAENABLED[i])
                host.StartLive(i);
        Thread.Sleep(1000);
        for (int i = 0; i < grabber.CAMERAENABLED.Length; i++)
        {
            if (!grabber.CAMERAENABLED[i])
                continue;
            host.StopLive(i);
            Console.WriteLine($"camera {i}: {live[i]} live frames");
        }

        host.SETUP();
        for (int i = 0; i < grabber.CAMERAENABLED.Length; i++)
            if (grabber.CAMERAENABLED[i])
                Console.WriteLine($"camera {i}: ExpTime {host.GetParam(i, "ExpTime")}");
        host.DISPOSE();
    }
}
