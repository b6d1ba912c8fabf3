using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Configuration interface of FrameFlt's generic sample push source filter (the interface of
    /// the DirectShow.NET "generic sample source filter" sample): the media type is set from a
    /// bitmap header and a callback fills each sample. The method order is the COM vtable
    /// order. The AM_MEDIA_TYPE methods take a pointer to the native structure.
    /// </summary>
    [Guid("CE50FFF9-1BA8-4788-8131-BDE7D4FFC27F"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGenericSampleConfig
    {
        /// <summary>
        /// Builds the output media type from the bitmap header and the frame time in 100 ns units.
        /// </summary>
        [PreserveSig]
        int SetMediaTypeFromBitmap(BitmapInfoHeader bmi, long lFPS);

        [PreserveSig]
        int SetMediaType(IntPtr amt);

        [PreserveSig]
        int SetMediaTypeEx(IntPtr amt, int lBufferSize);

        [PreserveSig]
        int SetBitmapCB(IGenericSampleCB pfn);
    }
}
