// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System;

namespace Avaldata.Tf.Net
{
    public enum OpenAccessModeEnum
    {
        AAM_OPEN_EXCLUSIVE,
    }

    /// <summary>A node of the acquisition tree: the sender of a board's events.</summary>
    public class ITraAcqNode
    {
    }

    /// <summary>A feature named by an event.</summary>
    public class ITraFeature
    {
    }

    /// <summary>One delivered frame: 8-bit pixels, rows packed, in a board's buffer.</summary>
    public class ITraImage
    {
        internal ITraImage(uint width, uint height, IntPtr data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public uint Width { get; }
        public uint Height { get; }
        public IntPtr Data { get; }
    }

    public delegate void FrameEndEventHandler(ITraAcqNode sender, ITraImage image, IntPtr context);
    public delegate void CameraRemovalEventHandler(ITraAcqNode sender, ITraFeature feature, IntPtr context);
}
