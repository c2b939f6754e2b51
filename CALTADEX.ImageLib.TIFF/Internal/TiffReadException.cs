/*
 * Raised when TIFF data cannot be read, such as too-short Melanie data or non-integer tags.
 */
using System;

namespace CALTADEX.ImageLib.TIFF.Internal
{
    public class TiffReadException : Exception
    {
        public TiffReadException(string message) : base(message) { }
        public TiffReadException(string message, Exception inner) : base(message, inner) { }
    }
}
