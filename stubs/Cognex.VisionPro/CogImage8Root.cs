// Stand-in for the vendor's image library (Cognex VisionPro), which no registry serves:
// an 8-bit root that wraps the caller's pixel memory without copying it.
using System;
using Cognex.VisionPro.Exceptions;

namespace Cognex.VisionPro
{
    public class CogImage8Root
    {
        internal int Width { get; private set; }
        internal int Height { get; private set; }
        internal int Stride { get; private set; }
        internal IntPtr Pixels { get; private set; }
        private IDisposable _owner;

        /// <summary>Wraps width x height 8-bit pixels at pixels, rows stride bytes apart; owner keeps the memory.</summary>
        public void Initialize(int width, int height, IntPtr pixels, int stride, IDisposable owner)
        {
            if (width <= 0 || height <= 0)
                throw new CogException($"Image size {width}x{height} is not positive.");
            if (stride < width)
                throw new CogException($"Stride {stride} is less than width {width}.");
            if (pixels == IntPtr.Zero)
                throw new CogException("Pixel memory is null.");
            Width = width;
            Height = height;
            Stride = stride;
            Pixels = pixels;
            _owner = owner;
        }
    }
}
