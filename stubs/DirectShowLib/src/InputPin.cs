// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: a filter's input pin, which remembers the output pin connected to it (internal).

namespace DirectShowLib
{
    internal class InputPin : IPin
    {
        public InputPin(IBaseFilter filter)
        {
            Filter = filter;
        }

        public IBaseFilter Filter { get; }

        public IPin Connected { get; set; }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Connected;
            return ppPin == null ? HR.VFW_E_NOT_CONNECTED : HR.S_OK;
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo {filter = Filter, dir = PinDirection.Input, name = "Input"};
            return HR.S_OK;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            ppEnum = null;
            return HR.E_NOTIMPL;
        }
    }
}
