// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: freeing media types and pin infos, and reading a pin's category.

using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsUtils
    {
        /// <summary>Frees the format block (task memory) and clears the media type.</summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
                return;
            if (mediaType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
            mediaType.unkPtr = IntPtr.Zero;
        }

        /// <summary>Nothing to release: the stand-in's pin infos hold managed references only.</summary>
        public static void FreePinInfo(PinInfo pinInfo)
        {
        }

        /// <summary>
        /// The category comes from the pin's property set, which the stand-in's pins do not have:
        /// a pin that is an <see cref="IPinCategory"/> reports its own, any other reports none.
        /// </summary>
        public static Guid GetPinCategory(IPin pin)
        {
            return (pin as IPinCategory)?.Category ?? Guid.Empty;
        }
    }
}
