// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Capture Graph Builder: finds interfaces and pins on the filters it is given; has no AVI multiplexer.

using System;
using System.Linq;

namespace DirectShowLib
{
    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private IGraphBuilder _graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            _graph = pfg;
            return HR.S_OK;
        }

        /// <summary>There is no AVI multiplexer or file writer filter here, so no file can be set up.</summary>
        public int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink)
        {
            ppbf = null;
            ppSink = null;
            return HR.E_NOTIMPL;
        }

        /// <summary>The filter itself is searched for the interface with the requested IID.</summary>
        public int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            ppint = null;
            if (pbf == null)
                return HR.E_POINTER;
            if (pbf.GetType().GetInterfaces().Any(i => i.GUID == riid))
            {
                ppint = pbf;
                return HR.S_OK;
            }
            return HR.E_NOINTERFACE;
        }

        public int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            if (pSource == null)
                return HR.E_POINTER;
            return _graph == null ? HR.VFW_E_NOT_CONNECTED : HR.S_OK;
        }

        public int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int num, out IPin ppPin)
        {
            ppPin = DsFindPin.ByDirection(pSource as IBaseFilter, pindir, num);
            return ppPin == null ? HR.VFW_E_NOT_FOUND : HR.S_OK;
        }
    }
}
