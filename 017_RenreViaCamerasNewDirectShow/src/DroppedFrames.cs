/*
 * Reports captured and dropped frame counts for a capture session. Each count is relative to a
 * baseline taken in Initialize. When the frame filter's divisor changes between reads, the
 * baselines are retaken, so both counts restart from zero. Dropped frames come only from
 * IAMDroppedFrames and only while the divisor is 1. Captured frames come from the filter's
 * FrameCount when it divides frames, otherwise from the device. With neither source available,
 * captured frames are estimated from elapsed time multiplied by frame rate.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using FrameFilter;

namespace RenreVia.Cameras.NewDirectShow
{
    public sealed class DroppedFrames : IDisposable
    {
        private readonly IFrameFlt _frameFilter;
        private readonly double _frameRate;

        private readonly DateTime _startTime;
        private int _baseCaptured;
        private int _baseDropped;
        private IAMDroppedFrames _droppedFrames;
        /// <summary>
        /// Holds the divisor in effect when the baselines were last taken. Each read compares it
        /// with the filter's current divisor.
        /// </summary>
        private int _lastDivisor;

        public DroppedFrames(IAMDroppedFrames iAMDroppedFrames, double frameRate) : this(iAMDroppedFrames, null, frameRate)
        {
        }

        public DroppedFrames(IAMDroppedFrames iAMDroppedFrames, IFrameFlt frameFilter, double frameRate)
        {
            _frameFilter = frameFilter;
            _frameRate = frameRate;
            _startTime = DateTime.UtcNow;
            _droppedFrames = iAMDroppedFrames;
            Initialize();
        }

        public int NumDropped
        {
            get
            {
                if (_droppedFrames == null)
                    return 0;
                // For example, if the divisor moves from 1 to 4, Initialize records 4. RawDropped
                // then yields 0 for both the baseline and the reading, so NumDropped stays 0.
                if ((_frameFilter != null) && (_lastDivisor != _frameFilter.FrameDivisor))
                    Initialize();
                return RawDropped - _baseDropped;
            }
        }

        private int RawDropped
        {
            get
            {
                // Dropped frames are not counted while the filter passes only one frame in
                // several.
                if (_lastDivisor != 1)
                    return 0;

                int droppedDepr;
                // Any nonzero HRESULT is reported as zero dropped frames.
                return _droppedFrames.GetNumDropped(out droppedDepr) == 0 ? droppedDepr : 0;
            }
        }

        public int NumCaptured
        {
            get
            {
                if (_droppedFrames == null && _frameFilter == null)
                    return (int) ((DateTime.UtcNow - _startTime).TotalSeconds*_frameRate);
                if (_frameFilter != null && _lastDivisor != _frameFilter.FrameDivisor)
                    Initialize();
                return RawCaptured - _baseCaptured;
            }
        }

        private int RawCaptured
        {
            get
            {
                // While frames are being divided, the filter's own count is used instead of the
                // device's count of frames not dropped.
                if (_lastDivisor != 1 && _frameFilter != null)
                    return _frameFilter.FrameCount;
                if (_droppedFrames == null && _frameFilter != null)
                    return _frameFilter.FrameCount;

                var res = 0;
                // A failed GetNumNotDropped yields 0. If there is no device interface, res stays
                // 0.
                return _droppedFrames != null && _droppedFrames.GetNumNotDropped(out res) != 0 ? 0 : res;
            }
        }

        /// <summary>
        /// Retrieves the average size of each captured frame in bytes. 
        /// </summary>
        public int AverageFrameSize
        {
            get
            {
                if (_droppedFrames == null)
                    return 0;
                int avgFrameSize;
                return _droppedFrames.GetAverageFrameSize(out avgFrameSize) != 0 ? 0 : avgFrameSize;
            }
        }

        /// <summary>
        /// Returns whether IAMDroppedFrames was initialized or we used timer-based counter
        /// </summary>
        public bool IsExact => (_droppedFrames != null);

        public TimeSpan Elapsed => (DateTime.UtcNow - _startTime);

        public void Dispose()
        {
            if (_droppedFrames == null) return;
            // After release the field is nulled, so NumDropped and AverageFrameSize return 0 and
            // IsExact becomes false.
            if (Marshal.IsComObject(_droppedFrames)) Marshal.ReleaseComObject(_droppedFrames);
            _droppedFrames = null;
        }

        private void Initialize()
        {
            // With no frame filter, the divisor is treated as 1, so device dropped counts are
            // used.
            _lastDivisor = _frameFilter?.FrameDivisor ?? 1;
            if (_droppedFrames != null)
                _baseDropped = RawDropped;
            if (_droppedFrames != null || _frameFilter != null)
                _baseCaptured = RawCaptured;
        }
    }
}
