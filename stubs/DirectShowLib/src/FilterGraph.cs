// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Filter Graph Manager: keeps its filters and run state, connects the
// simulated webcam to a sample grabber and runs the webcam while the graph runs; renders nothing.

using System;
using System.Collections.Generic;
using System.Linq;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IMediaControl, IMediaEventSink, IMediaEventEx, IVideoWindow, IBasicVideo
    {
        private readonly List<IBaseFilter> _filters = new List<IBaseFilter>();
        private FilterState _state = FilterState.Stopped;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null)
                return HR.E_POINTER;
            if (!_filters.Contains(pFilter))
                _filters.Add(pFilter);
            return HR.S_OK;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            (pFilter as SimulatedCaptureFilter)?.Stop();
            return _filters.Remove(pFilter) ? HR.S_OK : HR.VFW_E_NOT_FOUND;
        }

        public int Disconnect(IPin ppin)
        {
            if (ppin == null)
                return HR.E_POINTER;
            (ppin as SimulatedCapturePin)?.Disconnect();
            ((ppin as InputPin)?.Filter as SampleGrabber)?.Disconnect();
            return HR.S_OK;
        }

        /// <summary>The simulated webcam's pin connects for real; other pins are taken as connected.</summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            if (ppinOut == null || ppinIn == null)
                return HR.E_POINTER;
            return ppinOut is SimulatedCapturePin source ? source.Connect(ppinIn) : HR.S_OK;
        }

        /// <summary>Running starts the simulated webcams' frames; pausing or stopping ends them.</summary>
        public int Run()
        {
            _state = FilterState.Running;
            foreach (var source in _filters.OfType<SimulatedCaptureFilter>())
                source.Run();
            return HR.S_OK;
        }

        public int Pause()
        {
            return SetStopped(FilterState.Paused);
        }

        public int Stop()
        {
            return SetStopped(FilterState.Stopped);
        }

        private int SetStopped(FilterState state)
        {
            _state = state;
            foreach (var source in _filters.OfType<SimulatedCaptureFilter>())
                source.Stop();
            return HR.S_OK;
        }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = _state;
            return HR.S_OK;
        }

        public int Notify(EventCode evCode, IntPtr evParam1, IntPtr evParam2)
        {
            return HR.S_OK;
        }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            return HR.S_OK;
        }

        public int put_Owner(IntPtr Owner)
        {
            return HR.S_OK;
        }

        public int put_WindowStyle(WindowStyle WindowStyle)
        {
            return HR.S_OK;
        }

        public int put_Visible(OABool Visible)
        {
            return HR.S_OK;
        }

        public int SetWindowPosition(int Left, int Top, int Width, int Height)
        {
            return HR.S_OK;
        }

        // No renderer is ever connected: the video size is that of a connected sample grabber.
        public int get_VideoWidth(out int pVideoWidth)
        {
            return GetVideoSize(out pVideoWidth, out _);
        }

        public int get_VideoHeight(out int pVideoHeight)
        {
            return GetVideoSize(out _, out pVideoHeight);
        }

        public int GetVideoSize(out int pWidth, out int pHeight)
        {
            var header = _filters.OfType<SampleGrabber>().Select(g => g.ConnectedHeader).FirstOrDefault(h => h != null);
            pWidth = header?.Width ?? 0;
            pHeight = header?.Height ?? 0;
            return header == null ? HR.VFW_E_NOT_CONNECTED : HR.S_OK;
        }
    }
}
