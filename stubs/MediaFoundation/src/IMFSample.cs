// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a media sample.

namespace MediaFoundation
{
    public interface IMFSample
    {
        HResult AddBuffer(IMFMediaBuffer pBuffer);
        HResult SetSampleTime(long hnsSampleTime);
        HResult SetSampleDuration(long hnsSampleDuration);
    }
}
