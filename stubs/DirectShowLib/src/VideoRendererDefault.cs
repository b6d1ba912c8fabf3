// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the default video renderer filter; it has no pins here.

namespace DirectShowLib
{
    public class VideoRendererDefault : IBaseFilter
    {
        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinList(new IPin[0]);
            return HR.S_OK;
        }
    }
}
