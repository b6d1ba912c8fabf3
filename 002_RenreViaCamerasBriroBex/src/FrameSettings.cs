using System;
using System.Runtime.CompilerServices;
using RenreVia.Cameras.BriroBex.SDKWrapper;

namespace RenreVia.Cameras.BriroBex
{
    /// <summary>
    /// A class to help with calculating some of the camera
    /// parameter values.
    /// </summary>
    internal class FrameSettings
    {
        private double _bestFrameRate;
        private ushort _bestHb;
        private ushort[] _hbMin = new ushort[50];

        public ushort Width { get; private set; }

        public ushort Height { get; private set; }

        public ushort PixClock { get; set; }

        public ushort Hb { get; set; }

        public ushort Vb { get; private set; }

        public ushort Lines { get; private set; }

        public int Exposure { get; set; }

        /// <summary>
        /// Adjusted for 10/2/1 frame speed options
        /// </summary>
        private int _factor = 1;

        /// <summary>
        /// RowTime is in microseconds when PixClock is in MHz. With Width 1280, Hb 200 and PixClock
        /// 40, RowTime is 1480 / 40 = 37.
        /// </summary>
        public double RowTime => (Width + Hb) * 1.0 / PixClock;

        /// <summary>
        /// microseconds
        /// </summary>
        public double FrameTime => RowTime * (Height + Vb) * _factor;

        /// <summary>
        /// in frames per second
        /// </summary>
        public double ExpectedFrameRate => 1000000.0 / (RowTime * (Height + Vb)) / _factor;
        
        /// <summary>
        /// Recalculate lines value and determine whether Hb will need changing
        /// </summary>
        /// <param name="msExposure"></param>
        /// <param name="limits"></param>
        /// <param name="frameSpeed"></param>
        public void CalculateNewSettings(int msExposure, ParamsLimits limits, LorneLor.ENUM_FRAME_SPEED frameSpeed)
        {
            AdjustExposure(msExposure, limits, frameSpeed);
        }

        public void DecreaseRate(ParamsLimits limits, double observedFrameRate, LorneLor.ENUM_FRAME_SPEED frameSpeed)
        {
            // This records a floor for Hb at the current pixel clock, at least Hb + 20 or 10%
            // above the previous floor. For example, Hb 400 with no floor gives 420. The array has
            // 50 slots, so PixClock must stay below 50.
            _hbMin[PixClock] = (ushort)Math.Max((ushort)(Hb + 20), _hbMin[PixClock] * 1.1);
            // Hb is raised by about 11%, so 400 becomes 444, before the range check.
            var newValue = limits.EnsureHbInRange((ushort) (Hb*1.11));
            if (ExpectedFrameRate < _bestFrameRate)
            {
                // The maths here may not be able to pick a PixClock value that matches our last-best Hb.
                // The code would have to choose the next highest Hb setting and that may not give a better rate
                // (as the time spare by reducing Hb would be used by the new rows which have been added).
                // So, if the maths suggest that the current rate would be worse than the previous
                // best... then just use that old value.
                newValue = _bestHb;
            }

            // Exposure is recalculated only when Hb actually moved, because the line count depends
            // on RowTime.
            if (newValue != Hb)
            {
                Hb = newValue;
                AdjustExposure(Exposure, limits, frameSpeed);
            }
        }

        public void IncreaseRate(ParamsLimits limits, double observedFrameRate, LorneLor.ENUM_FRAME_SPEED frameSpeed)
        {
            RememberGoodRate(observedFrameRate);
            // Hb is lowered by about 5% (truncated) to buy a higher frame rate.
            Hb = limits.EnsureHbInRange((ushort) (Hb*.95));

            if (Hb < _hbMin[PixClock])
            {
                // approaching a level where the frames cannot be saved in time,
                // back off a little.
                _hbMin[PixClock] = (ushort)(_hbMin[PixClock] * .98);
                Hb = _hbMin[PixClock];
            }

            AdjustExposure(Exposure, limits, frameSpeed);
        }

        /// <summary>
        /// This keeps the Hb that gave the highest observed rate since the last ResetLimits.
        /// DecreaseRate falls back to it.
        /// </summary>
        private void RememberGoodRate(double observedFrameRate)
        {
            if (observedFrameRate > _bestFrameRate)
            {
                _bestFrameRate = observedFrameRate;
                _bestHb = Hb;
            }
        }
        
        /// <summary>
        /// This converts an exposure in ms into a sensor line count for the current row time. The
        /// frame-speed divisor makes each row take factor times longer, so the exposure is divided
        /// by it first.
        /// </summary>
        private void AdjustExposure(int msExposure, ParamsLimits limits, LorneLor.ENUM_FRAME_SPEED frameSpeed)
        {
            int factor = 1;
            if (frameSpeed == LorneLor.ENUM_FRAME_SPEED.DIV_2)
                factor = 2;
            if (frameSpeed == LorneLor.ENUM_FRAME_SPEED.DIV_10)
                factor = 10;

            // _factor must be stored here, because FrameTime and ExpectedFrameRate use whatever
            // value the last call left. Before any call it is 1.
            _factor = factor;
            Exposure = msExposure;
            int usExposure = 1000 * msExposure / factor;
            
            // Milliseconds are converted to microseconds and divided by the row time. For example,
            // 50 ms at RowTime 37 gives 1351 lines, and with DIV_2 it gives 25 ms and 675 lines.
            int lines = (int) (usExposure / RowTime);
            // Lines is written to the camera as a ushort. Longer exposures are reached by
            // lengthening each row instead.
            if (lines > 65534)
            {
                lines = 60000;
                // Integer division is used here. For example, 5000 ms over 60000 lines gives a row
                // time of 83 us.
                int newRowTime = usExposure / lines;
                // This is the Hb that gives the new row time at the current clock. For example, 83
                // * 40 - 1280 = 2040.
                int newHb = newRowTime * PixClock - Width;
                if (newHb > limits.MaxHb)
                {
                    newHb = limits.MaxHb;
                    // A lower pixel clock makes rows longer without exceeding MaxHb. Because the
                    // first Hb was above MaxHb, this result is always below the current PixClock,
                    // so it stays inside _hbMin.
                    ushort newPixClock = (ushort)((Width + newHb) / newRowTime);
                    if (newPixClock < limits.MinPixClock)
                        newPixClock = limits.MinPixClock;
                    newHb = newRowTime * newPixClock - Width;
                    PixClock = newPixClock;
                }

                Hb = (ushort)newHb;
            }
            // The cast to ushort is exact here, because lines is at most 65534 at this point.
            Lines = (ushort) lines;
        }

        /// <summary>
        /// This reads the geometry and timing the camera currently holds. Its results depend on the
        /// pixel clock already set on the camera.
        /// </summary>
        public void Initialize(MyBriroBexCamera camera)
        {
            Hb = camera.GetHB();
            Vb = camera.GetVB();
            Width = (ushort) camera.GetImageWidth();
            Height = (ushort) camera.GetImageHeight();
            PixClock = camera.GetPixClock();
            Lines = (ushort) camera.GetLines();

            // RowTime in us times Lines, divided by 1000, gives ms. For example, 37 * 1351 / 1000
            // gives 49.
            Exposure = (int) (RowTime * Lines / 1000.0);
        }

        /// <summary>
        /// Only values that differ from the camera's read-back are written. The return value tells
        /// the caller whether timing changed and the rate measurement must restart. Width, Height
        /// and Exposure are never written; exposure reaches the camera through Lines.
        /// </summary>
        public bool Apply(MyBriroBexCamera camera)
        {
            var setSomething = false;

            if (Hb != camera.GetHB())
            {
                camera.SetHB(Hb);
                setSomething = true;
            }

            if (Vb != camera.GetVB())
            {
                camera.SetVB(Vb);
                setSomething = true;
            }

            if (PixClock != camera.GetPixClock())
            {
                camera.SetPixClock(PixClock);
                setSomething = true;
            }

            if (Lines != camera.GetLines())
            {
                camera.SetLines(Lines);
                setSomething = true;
            }

            return setSomething;
        }

        /// <summary>
        /// After changing the frame speed mode or parameter limits, we should forget all the observed limits,
        /// as, on some machines, various combinations of params change may give better or worse results.
        /// </summary>
        public void ResetLimits()
        {
            _hbMin = new ushort[50];
            _bestFrameRate = 0;
            _bestHb = 0;
        }
    }
}
