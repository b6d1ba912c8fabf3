// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Sample Grabber filter: keeps its media type and callback; never connected, so never called back.

using System;

namespace DirectShowLib
{
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        private AMMediaType _mediaType;
        private ISampleGrabberCB _callback;

        public int SetMediaType(AMMediaType pmt)
        {
            if (pmt == null)
                return HR.E_POINTER;
            // Copied: the caller frees its media type right after.
            _mediaType = new AMMediaType { majorType = pmt.majorType, subType = pmt.subType, formatType = pmt.formatType };
            return HR.S_OK;
        }

        public int GetConnectedMediaType(AMMediaType pmt)
        {
            return HR.VFW_E_NOT_CONNECTED;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            return HR.S_OK;
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinList(new IPin[0]);
            return HR.S_OK;
        }
    }
}
