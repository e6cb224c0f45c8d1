// Stand-in for the vendor's image library (Cognex VisionPro), which no registry serves:
// an 8-bit grey image read through its root.
using System;
using System.Runtime.InteropServices;

namespace Cognex.VisionPro
{
    public class CogImage8Grey
    {
        private CogImage8Root _root;

        public void SetRoot(CogImage8Root root)
        {
            _root = root;
        }

        public int Width => _root?.Width ?? 0;

        public int Height => _root?.Height ?? 0;

        public byte GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                throw new ArgumentOutOfRangeException();
            return Marshal.ReadByte(_root.Pixels, y * _root.Stride + x);
        }
    }
}
