// Stands in for MediaFoundation.dll (MF.Net), a wrapper of Windows' Media Foundation, which this
// platform has not: a media type.

namespace MediaFoundation
{
    public interface IMFMediaType : IMFAttributes
    {
    }
}
