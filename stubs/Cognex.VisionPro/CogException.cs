// Stand-in for the vendor's image library (Cognex VisionPro), which no registry serves:
// the error its image types throw.
using System;

namespace Cognex.VisionPro.Exceptions
{
    public class CogException : Exception
    {
        public CogException(string message) : base(message)
        {
        }
    }
}
