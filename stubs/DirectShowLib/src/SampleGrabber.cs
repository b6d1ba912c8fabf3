// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Sample Grabber filter: takes a source pin whose format has the media type
// it was given, and hands each sample from it to its callback (BufferCB).

using System;

namespace DirectShowLib
{
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        private AMMediaType _mediaType;
        private ISampleGrabberCB _callback;
        private int _whichMethod;
        private Guid _connectedSubType;
        private VideoInfoHeader _connectedFormat;

        public SampleGrabber()
        {
            Input = new InputPin(this);
        }

        internal InputPin Input { get; }

        public int SetMediaType(AMMediaType pmt)
        {
            if (pmt == null)
                return HR.E_POINTER;
            // Copied: the caller frees its media type right after.
            _mediaType = new AMMediaType { majorType = pmt.majorType, subType = pmt.subType, formatType = pmt.formatType };
            return HR.S_OK;
        }

        /// <summary>Fills in the connected format; the caller frees its format block.</summary>
        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (pmt == null)
                return HR.E_POINTER;
            var format = _connectedFormat;
            if (format == null)
                return HR.VFW_E_NOT_CONNECTED;
            var connected = SimulatedCapturePin.MakeMediaType(_connectedSubType, format);
            pmt.majorType = connected.majorType;
            pmt.subType = connected.subType;
            pmt.formatType = connected.formatType;
            pmt.fixedSizeSamples = connected.fixedSizeSamples;
            pmt.sampleSize = connected.sampleSize;
            pmt.formatSize = connected.formatSize;
            pmt.formatPtr = connected.formatPtr;
            return HR.S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            _whichMethod = WhichMethodToCallback;
            return HR.S_OK;
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinList(new IPin[] {Input});
            return HR.S_OK;
        }

        /// <summary>The source pin's current format is taken when it matches the set media type.</summary>
        internal bool Accept(InputPin input, SimulatedCapturePin source)
        {
            var wanted = _mediaType;
            if (input.Connected != null || (wanted != null && wanted.majorType != Guid.Empty && wanted.majorType != MediaType.Video)
                || (wanted != null && wanted.subType != Guid.Empty && wanted.subType != source.CurrentSubType))
                return false;
            _connectedSubType = source.CurrentSubType;
            _connectedFormat = source.CurrentFormat;
            input.Connected = source;
            return true;
        }

        internal void Disconnect()
        {
            Input.Connected = null;
            _connectedFormat = null;
        }

        /// <summary>The connected video size, or null.</summary>
        internal BitmapInfoHeader ConnectedHeader => _connectedFormat?.BmiHeader;

        /// <summary>One sample from the source: the callback gets the buffer (method 1 only).</summary>
        internal void Deliver(double sampleTime, IntPtr buffer, int length)
        {
            var callback = _callback;
            if (callback != null && _whichMethod == 1)
                callback.BufferCB(sampleTime, buffer, length);
        }
    }
}
