// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Capture Graph Builder: finds interfaces and pins on the filters it is given,
// connects a source's pin to a filter downstream; has no AVI multiplexer.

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

        /// <summary>The filter itself, then its output pin of the category, is searched for the interface with the requested IID.</summary>
        public int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            ppint = null;
            if (pbf == null)
                return HR.E_POINTER;
            foreach (object candidate in new object[] {pbf, FindCategoryPin(pbf, pCategory)})
            {
                if (candidate != null && candidate.GetType().GetInterfaces().Any(i => i.GUID == riid))
                {
                    ppint = candidate;
                    return HR.S_OK;
                }
            }
            return HR.E_NOINTERFACE;
        }

        /// <summary>
        /// The source's pin of the category (a capture pin stands in for a missing preview pin, as
        /// the Smart Tee does) is connected to the first input of the filter in between; there is
        /// no renderer to connect after it.
        /// </summary>
        public int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            if (pSource == null)
                return HR.E_POINTER;
            if (_graph == null)
                return HR.VFW_E_NOT_CONNECTED;
            var pin = pSource as IPin ?? FindCategoryPin(pSource as IBaseFilter, PinCategory)
                      ?? FindCategoryPin(pSource as IBaseFilter, DirectShowLib.PinCategory.Capture);
            if (pin == null || pfCompressor == null)
                return HR.S_OK;
            return _graph.Connect(pin, DsFindPin.ByDirection(pfCompressor, PinDirection.Input, 0));
        }

        private static IPin FindCategoryPin(IBaseFilter filter, Guid category)
        {
            for (int i = 0; category != Guid.Empty; i++)
            {
                var pin = DsFindPin.ByDirection(filter, PinDirection.Output, i);
                if (pin == null || DsUtils.GetPinCategory(pin) == category)
                    return pin;
            }
            return null;
        }

        public int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int num, out IPin ppPin)
        {
            ppPin = DsFindPin.ByDirection(pSource as IBaseFilter, pindir, num);
            return ppPin == null ? HR.VFW_E_NOT_FOUND : HR.S_OK;
        }
    }
}
