using System;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// A class representing the integral exposure setting of a camera
    /// </summary>
    /// <remarks>
    /// Integral exposure refers to the HID and DirectShow seetings for exposure which are a 
    /// log-style defined by powers of 2, so to show milliseconds you need to do it logarithmically.
    /// In other words typical exposures are like:
    /// - 2ms, 4ms, 8ms, 16 ms etc
    /// </remarks>
    internal class ExposurePropertyControl : CameraPropertyControl, IIntExposureProperty
    {
        public ExposurePropertyControl(IAMCameraControl camera) : base(camera, CameraControlProperty.Exposure)
        {
        }

        /// <summary>
        /// Raw value n means 2^n seconds, so -3 gives 125 ms and 1 gives 2000 ms.
        /// </summary>
        public double ExposureMs
        {
            get { return 1000.0 / Math.Pow(2, - _value); }
            set
            {
                // value = 1000.0 / (2 ^ - Value) // by definition
                // 1000.0 / value = 2 ^ - Value
                // log(1000.0 / value) = - value log 2
                // Value = - log(1000.0 / value) / log(2)

                double raw = -Math.Log(1000.0 / value) / Math.Log(2);
                // Rounding to the nearest power of two means that setting 100 ms gives a raw value
                // of -3, which reads back as 125 ms.
                Value = (int)Math.Round(raw);
            }
        }

        public RawExposureValueType ExposureValueType
        {
            get { return RawExposureValueType.Integral; }
        }

        public double ResolutionMs
        {
            // Half of the current exposure is reported as the resolution, which is the gap down to
            // the next lower step.
            get { return ExposureMs / 2; }
        }

        public override string ToolTip
        {
            get
            {
                if (Id == CommonPropertyIDs.Exposure)
                {
                    return ("approx {0:F2} ms (*)\r\n(*) This exposure calculated from the DirectShow exposure specifications.\r\nMany (most?) cameras don't follow the specifications, so this value may well be incorrect.").Subst(ExposureMs);
                }
                return null;
            }
        }

        public override string ValueText
        {
            get
            {
                double ms = ExposureMs;
                // Under 1 s the value is shown in ms with one decimal; from 30 s up it is shown in
                // whole seconds.
                if (ms < 1000)
                    return string.Format("{0:F1}ms", ms);
                if (ms >= 30000)
                    return string.Format("{0:F0}s", ms / 1000);
                return string.Format("{0:F1}s", ms / 1000);
            }
        }

        public override int? TryParse(string text)
        {
            text = text.Trim().ToLower();
            // "ms" has to be checked before "s", because any text ending in "ms" also ends in "s".
            if (text.EndsWith("ms"))
            {
                text = text.Substring(0, text.Length - 2);
                var parsedVal = text.ParseDouble();
                if (parsedVal != null)
                    return (int)Math.Round(- Math.Log(1000.0 / parsedVal.Value) / Math.Log(2));
                return null;
            }

            if (text.EndsWith("s"))
            {
                text = text.Substring(0, text.Length - 1);
                var val = text.ParseDouble();
                if (val != null)
                    return (int)Math.Round(- Math.Log(1.0 / val.Value) / Math.Log(2));
                return null;
            }

            int iRes;
            // A bare integer is taken as the raw exponent, not as a time.
            if (int.TryParse(text, out iRes))
                return iRes;
            return null;
        }
    }
}
