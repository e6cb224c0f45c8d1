// Stand-in for the grabber boards' driver (Avaldata TransFlyer .NET SDK), which no registry serves:
// it simulates the boards and their cameras in memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Avaldata.Tf.Net
{
    /// <summary>
    /// A handle on a simulated board. While acquisition runs, its own thread writes a frame into
    /// the next buffer on each software trigger, or every few tens of milliseconds while
    /// TriggerMode is "Off" and ExposureMode "Timed", and raises FrameEnd once the frame's
    /// ExposureTime (in microseconds) is over.
    /// </summary>
    public class ITraAcqGrabber : ITraAcqNode, IDisposable
    {
        public event FrameEndEventHandler FrameEnd;
        /// <summary>No cable is pulled in a simulation, so nothing raises it.</summary>
        public event CameraRemovalEventHandler CameraRemoval;

        private readonly Board _board;
        private IntPtr[] _buffers = new IntPtr[0];
        private int[] _sizes = new int[0];
        /// <summary>Buffers outgrown by a larger frame; their frames stay readable until UnregisterBufferAll.</summary>
        private readonly List<IntPtr> _retired = new List<IntPtr>();
        private int _next;
        private int _frame;
        private Thread _thread;
        private volatile bool _running;
        private readonly AutoResetEvent _trigger = new AutoResetEvent(false);

        internal ITraAcqGrabber(Board board)
        {
            _board = board;
        }

        private bool IsOpen => _board.Holder == this;

        public bool Open(OpenAccessModeEnum mode)
        {
            lock (_board)
            {
                if (_board.Holder != null)
                    return false;
                _board.Holder = this;
                return true;
            }
        }

        public void Close()
        {
            GrabStop();
            lock (_board)
            {
                if (IsOpen)
                    _board.Holder = null;
            }
        }

        public void Dispose()
        {
            Close();
            UnregisterBufferAll();
        }

        public bool GetValue(string name, out int value) => _board.Features.TryGet(name, out value);

        public bool GetValue(string name, ref string value)
        {
            if (!_board.Features.TryGet(name, out string v))
                return false;
            value = v;
            return true;
        }

        public bool SetValue(string name, int value) => _board.Features.Set(name, value);

        public bool SetValue(string name, string value) => _board.Features.Set(name, value);

        public bool UserSetSave(string path) => _board.Features.Save(path);

        public bool UserSetLoad(string path) => _board.Features.Load(path);

        public bool GetFirstCamera(ref ITraAcqCamera camera)
        {
            camera = _board.Camera;
            return true;
        }

        public bool GrabPrepared(int count)
        {
            UnregisterBufferAll();
            if (!IsOpen || count < 1)
                return false;
            _buffers = new IntPtr[count];
            _sizes = new int[count];
            return true;
        }

        public bool Grab()
        {
            if (!IsOpen || _buffers.Length == 0)
                return false;
            if (!_running)
            {
                _running = true;
                _thread = new Thread(Run) { IsBackground = true, Name = "TF board" };
                _thread.Start();
            }
            return true;
        }

        public bool GrabStop()
        {
            _running = false;
            _trigger.Set();
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join();
            _thread = null;
            _trigger.Reset();
            return true;
        }

        public void UnregisterBufferAll()
        {
            GrabStop();
            foreach (IntPtr p in _buffers)
                if (p != IntPtr.Zero)
                    Marshal.FreeHGlobal(p);
            _retired.ForEach(Marshal.FreeHGlobal);
            _retired.Clear();
            _buffers = new IntPtr[0];
            _sizes = new int[0];
        }

        public bool Execute(string command)
        {
            if (command != "TriggerSoftware" || !IsOpen)
                return false;
            if (_running)
                _trigger.Set();
            return true;
        }

        private void Run()
        {
            while (_running)
            {
                bool triggered = _trigger.WaitOne(40);
                if (!_running)
                    break;
                if (triggered || (_board.Features.TryGet("TriggerMode", out string trigger) && trigger == "Off"
                    && _board.Features.TryGet("ExposureMode", out string mode) && mode == "Timed"))
                {
                    _board.Features.TryGet("ExposureTime", out int exposure);
                    // A frame whose exposure is cut short by GrabStop never comes.
                    if (!SpinWait.SpinUntil(() => !_running, Math.Max(0, exposure / 1000)))
                        Deliver(exposure);
                }
            }
        }

        /// <summary>
        /// Writes a moving pattern whose brightness grows with the frame's exposure and the
        /// camera's DigitalGain into the next buffer.
        /// </summary>
        private void Deliver(int exposure)
        {
            _board.Features.TryGet("Width", out int width);
            _board.Features.TryGet("Height", out int height);
            _board.Camera.Features.TryGet("DigitalGain", out double gain);
            width = Math.Max(0, width);
            height = Math.Max(0, height);
            int size = width * height;
            int slot = _next;
            _next = (_next + 1) % _buffers.Length;
            if (_sizes[slot] < size)
            {
                if (_buffers[slot] != IntPtr.Zero)
                    _retired.Add(_buffers[slot]);
                _buffers[slot] = Marshal.AllocHGlobal(size);
                _sizes[slot] = size;
            }

            double scale = Math.Max(0, exposure * gain / 10000.0);
            var pixels = new byte[size];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = (byte)Math.Min(255, (32 + ((x + y + 4 * _frame) & 63)) * scale);
            if (size > 0)
                Marshal.Copy(pixels, 0, _buffers[slot], size);
            _frame++;
            FrameEnd?.Invoke(this, new ITraImage((uint)width, (uint)height, _buffers[slot]), IntPtr.Zero);
        }
    }
}
