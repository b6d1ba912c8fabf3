// Stands in for DirectShowLib (DirectShow for .NET), a wrapper of Windows' DirectShow, which this
// platform has not: the Filter Graph Manager: keeps its filters and run state, renders nothing.

using System;
using System.Collections.Generic;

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
            return _filters.Remove(pFilter) ? HR.S_OK : HR.VFW_E_NOT_FOUND;
        }

        public int Disconnect(IPin ppin)
        {
            return ppin == null ? HR.E_POINTER : HR.S_OK;
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            return ppinOut == null || ppinIn == null ? HR.E_POINTER : HR.S_OK;
        }

        public int Run()
        {
            _state = FilterState.Running;
            return HR.S_OK;
        }

        public int Pause()
        {
            _state = FilterState.Paused;
            return HR.S_OK;
        }

        public int Stop()
        {
            _state = FilterState.Stopped;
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

        // No renderer is ever connected, so there is no video size to report.
        public int get_VideoWidth(out int pVideoWidth)
        {
            pVideoWidth = 0;
            return HR.VFW_E_NOT_CONNECTED;
        }

        public int get_VideoHeight(out int pVideoHeight)
        {
            pVideoHeight = 0;
            return HR.VFW_E_NOT_CONNECTED;
        }

        public int GetVideoSize(out int pWidth, out int pHeight)
        {
            pWidth = pHeight = 0;
            return HR.VFW_E_NOT_CONNECTED;
        }
    }
}
