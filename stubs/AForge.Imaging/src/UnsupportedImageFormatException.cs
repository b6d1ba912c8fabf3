// Stands in for AForge.Imaging.UnsupportedImageFormatException (AForge.Imaging.dll): thrown for
// pixel formats a filter does not handle.
using System;

namespace AForge.Imaging
{
    public class UnsupportedImageFormatException : ArgumentException
    {
        public UnsupportedImageFormatException(string message) : base(message) { }
    }
}
