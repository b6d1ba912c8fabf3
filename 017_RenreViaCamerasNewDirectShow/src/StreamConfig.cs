/*
 * Wraps an IAMStreamConfig to list a capture pin's video modes, read the current mode and frame
 * rate, and switch modes. GetAvailableModes stores each mode's capability index, and SetMode later
 * fetches that capability again by index through GetMediaType and applies it. The capability
 * buffer size is cached by the first count query. Dispose releases the COM object; after that,
 * GetAvailableModes returns an empty list and GetFrameRate returns 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DirectShowLib;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public sealed class StreamConfig : ComBase, IDisposable
    {
        /// <summary>
        /// Size of the caps structure the pin reports; it stays 0 until GetAvailableModes or
        /// GetMediaType fetches it.
        /// </summary>
        private Int32 _bufSize = 0;
        private IAMStreamConfig _streamConfig = null;

        public StreamConfig(IAMStreamConfig iAMStreamConfig)
        {
            this._streamConfig = iAMStreamConfig;
        }

        public void Dispose()
        {
            if (this._streamConfig != null)
            {
                if (Marshal.IsComObject(this._streamConfig)) Marshal.ReleaseComObject(this._streamConfig);
            }
            this._streamConfig = null;
        }

        public List<ModeInfo> GetAvailableModes()
        {
            List<ModeInfo> modes = new List<ModeInfo>();

            if (this._streamConfig == null)
                return modes;

            int hr, iC, buf;
            hr = this._streamConfig.GetNumberOfCapabilities(out iC, out buf);
            if (FAILED(hr))
                return modes;

            // store this for later
            this._bufSize = buf;

            // One buffer is reused for every GetStreamCaps call and freed after the loop.
            IntPtr allocTask = Marshal.AllocCoTaskMem(buf);

            for (int j = 0; j < iC; j++)
            {
                AMMediaType mt;
                hr = this._streamConfig.GetStreamCaps(j, out mt, allocTask);
                // Failed or empty entries are skipped. Only VideoInfo formats become modes, but
                // every media type that comes back is freed.
                if (hr == DsResults.S_Ok && mt != null)
                {
                    if (mt.formatType == FormatType.VideoInfo)
                    {
                        var mode = StreamConfigPropertyControl.BuildModeInfoFromMediaType(mt, j);
                        modes.Add(mode);

                    }
                    DsUtils.FreeAMMediaType(mt);
                    mt = null;
                }
            }

            Marshal.FreeCoTaskMem(allocTask);

            return modes;
        }

        public ModeInfo GetMode()
        {
            AMMediaType mt;
            int hr = this._streamConfig.GetFormat(out mt);
            // Any nonzero HRESULT, including a success code other than S_OK, gives null.
            if (hr == 0)
            {
                // Index -1 marks a mode read from the current format rather than from the
                // capability list.
                ModeInfo info = StreamConfigPropertyControl.BuildModeInfoFromMediaType(mt, -1);

                DsUtils.FreeAMMediaType(mt);
                return info;
            }
            else return null;
        }

        public double GetFrameRate()
        {
            double result = 1;
            AMMediaType mt;
            int hr;

            if (this._streamConfig != null)
            {
                hr = this._streamConfig.GetFormat(out mt);
                if (hr == 0)
                {
                    if (mt.formatType == FormatType.VideoInfo)
                    {
                        VideoInfoHeader v = ComBase.MakeVideoInfoHeader(mt);
                        // AvgTimePerFrame is in 100-ns units, so 333333 gives about 30.0 frames
                        // per second; when no VideoInfo format is available the result stays 1.
                        result = (double)10000000 / v.AvgTimePerFrame;
                    }
                    DsUtils.FreeAMMediaType(mt);
                }
            }

            return result;
        }

        public void SetMode(ModeInfo mode)
        {
            // Fetches the media type again from the capability list using the mode's stored index;
            // a SetFormat failure is logged and thrown as an exception.
            var mt = GetMediaType(mode.Index);
            if (mt != null)
            {
                Logger.Info(string.Format("Setting new format on StreamConfig : UnkPtr={0:X}, FormatPtr={1:X}+{2}", mt.unkPtr.ToInt64(), mt.formatPtr.ToInt64(), mt.formatSize));
                var hr = this._streamConfig.SetFormat(mt);
                if (FAILED(hr))
                {
                    Logger.Error(string.Format("Setting stream format to {0} failed", mode));
                    DsError.ThrowExceptionForHR(hr);
                }

            }
            DsUtils.FreeAMMediaType(mt);


        }

        private AMMediaType GetMediaType(int index)
        {
            AMMediaType mt;
            // Fetches the buffer size here when GetAvailableModes has not run first.
            if (this._bufSize == 0)
            {
                int count;
                this._streamConfig.GetNumberOfCapabilities(out count, out this._bufSize);
            }
            var ptr = Marshal.AllocCoTaskMem(this._bufSize);
            var hr = this._streamConfig.GetStreamCaps(index, out mt, ptr);
            // A failed GetStreamCaps is only logged, and mt is returned as the call left it. The
            // caps buffer is freed right away because only mt is kept.
            Logger.LogIfFailed(hr);
            Marshal.FreeCoTaskMem(ptr);
            return mt;
        }
    }
}
