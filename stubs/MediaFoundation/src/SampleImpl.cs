// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a sample holding buffers and times (internal).

using System;
using System.Collections.Generic;

namespace MediaFoundation
{
    internal class SampleImpl : IMFSample, IDisposable
    {
        private readonly List<IMFMediaBuffer> _buffers = new List<IMFMediaBuffer>();
        private long _time;
        private long _duration;

        public HResult AddBuffer(IMFMediaBuffer pBuffer)
        {
            if (pBuffer == null)
                return HResult.E_POINTER;
            _buffers.Add(pBuffer);
            return HResult.S_OK;
        }

        public HResult SetSampleTime(long hnsSampleTime)
        {
            _time = hnsSampleTime;
            return HResult.S_OK;
        }

        public HResult SetSampleDuration(long hnsSampleDuration)
        {
            _duration = hnsSampleDuration;
            return HResult.S_OK;
        }

        public void Dispose()
        {
            _buffers.Clear();
        }
    }
}
