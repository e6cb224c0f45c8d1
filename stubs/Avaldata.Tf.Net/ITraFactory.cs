// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System;

namespace Avaldata.Tf.Net
{
    /// <summary>Finds the simulated boards: AVALTF_GRABBERS of them, 2 when unset.</summary>
    public class ITraFactory : IDisposable
    {
        private uint _count;

        public bool UpdateInterfaceList(int timeoutMs, ref bool updated)
        {
            string env = Environment.GetEnvironmentVariable("AVALTF_GRABBERS");
            if (string.IsNullOrEmpty(env))
                _count = 2;
            else if (!uint.TryParse(env, out _count))
                return false;
            updated = true;
            return true;
        }

        public bool GetNumberOfGrabber(ref uint count)
        {
            count = _count;
            return true;
        }

        public bool GetGrabber(uint index, ref ITraAcqGrabber grabber)
        {
            if (index >= _count)
                return false;
            grabber = new ITraAcqGrabber(Board.Get(index));
            return true;
        }

        public void Destroy()
        {
        }

        public void Dispose()
        {
        }
    }
}
