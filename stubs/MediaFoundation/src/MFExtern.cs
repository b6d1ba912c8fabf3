// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: the Media Foundation functions. Memory buffers, samples, media types and image copies are done here; start-up and the sink writer report E_NOTIMPL, as there is no encoder.

using System;
using MediaFoundation.ReadWrite;

namespace MediaFoundation
{
    public static class MFExtern
    {
        /// <summary>No Media Foundation runtime (and no WMV encoder) exists here.</summary>
        public static HResult MFStartup(int version, MFStartup dwFlags)
        {
            return HResult.E_NOTIMPL;
        }

        public static HResult MFCreateSinkWriterFromURL(string pwszOutputURL, object pByteStream, IMFAttributes pAttributes, out IMFSinkWriter ppSinkWriter)
        {
            ppSinkWriter = null;
            return HResult.E_NOTIMPL;
        }

        public static HResult MFCreateMediaType(out IMFMediaType ppMFType)
        {
            ppMFType = new MediaTypeImpl();
            return HResult.S_OK;
        }

        public static HResult MFCreateMemoryBuffer(int cbMaxLength, out IMFMediaBuffer ppBuffer)
        {
            ppBuffer = null;
            if (cbMaxLength < 0)
                return HResult.E_INVALIDARG;
            ppBuffer = new MemoryBufferImpl(cbMaxLength);
            return HResult.S_OK;
        }

        public static HResult MFCreateSample(out IMFSample ppIMFSample)
        {
            ppIMFSample = new SampleImpl();
            return HResult.S_OK;
        }

        /// <summary>Copies <paramref name="dwLines"/> rows of <paramref name="dwWidthInBytes"/> bytes between strided images.</summary>
        public static unsafe HResult MFCopyImage(IntPtr pDest, int lDestStride, IntPtr pSrc, int lSrcStride, int dwWidthInBytes, int dwLines)
        {
            if (pDest == IntPtr.Zero || pSrc == IntPtr.Zero)
                return HResult.E_POINTER;
            for (int y = 0; y < dwLines; y++)
            {
                Buffer.MemoryCopy((byte*)pSrc + (long)y * lSrcStride, (byte*)pDest + (long)y * lDestStride, dwWidthInBytes, dwWidthInBytes);
            }
            return HResult.S_OK;
        }

        /// <summary>Packs width and height into one 64-bit attribute (width in the high half).</summary>
        public static HResult MFSetAttributeSize(IMFAttributes pAttributes, Guid guidKey, int unWidth, int unHeight)
        {
            return Pack(pAttributes, guidKey, unWidth, unHeight);
        }

        /// <summary>Packs numerator and denominator into one 64-bit attribute (numerator in the high half).</summary>
        public static HResult MFSetAttributeRatio(IMFAttributes pAttributes, Guid guidKey, int unNumerator, int unDenominator)
        {
            return Pack(pAttributes, guidKey, unNumerator, unDenominator);
        }

        private static HResult Pack(IMFAttributes pAttributes, Guid guidKey, int high, int low)
        {
            if (pAttributes == null)
                return HResult.E_POINTER;
            if (!(pAttributes is MediaTypeImpl store))
                return HResult.E_INVALIDARG;
            return store.SetUINT64(guidKey, ((long)(uint)high << 32) | (uint)low);
        }
    }
}
