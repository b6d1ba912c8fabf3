using System;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.NewDirectShow
{
    /// <summary>
    /// A class representing the "new" exposure setting of a camera, for DirectShow cameras that support it.
    /// </summary>
    /// <remarks>
    /// The NextGen control allows for integer microsecond based exposure controls, which are much more useful than the
    /// old fiixed 1, 2, 4, 8 powers of 2 based settings which give 2^n millisecond exposures.
    /// 
    /// This class makes use of the API of an existing IIntPropertyControl which must be supplied as a dependency, 
    /// and the NextGen control can be built from that.
    /// </remarks>
    public class ExtendedExposureControl : BasePropertyControl<double>, IDoubleExposureProperty
    {
        /// <summary>
        /// The raw device value times this factor gives the exposure in seconds, which is the unit
        /// of this control's value.
        /// </summary>
        private readonly double _scaleFactor;
        private readonly IIntPropertyControl _impl;
        /// <summary>
        /// This is the largest raw value the device reports; raw readings above it are left as they
        /// are.
        /// </summary>
        private readonly int _maxRaw;

        public ExtendedExposureControl(IIntPropertyControl basicExposureControl, int min, int max, int defVal, double scaleFactor)
        {
            _impl = basicExposureControl;
            _scaleFactor = scaleFactor;

            Default = ToDbl(defVal);
            Maximum = ToDbl(max);
            Minimum = ToDbl(min);
            AutoAvailable = basicExposureControl.AutoAvailable;
            ManualAvailable = basicExposureControl.ManualAvailable;
            // The value is read before _maxRaw is assigned, so during this first read the fallback
            // branch compares against 0.
            RetrieveValueIfNotUpToDate();

            _maxRaw = max;
        }

        private int ToInt(double exposure)
        {
            // The cast truncates toward zero, so a set value rounds down to the next lower device
            // step.
            return (int)(exposure / _scaleFactor);
        }

        private double ToDbl(int iVal)
        {
            return iVal * _scaleFactor;
        }

        protected override bool AreSignificantlyDifferent(double left, double right)
        {
            // This is a relative comparison, so values within 0.001% of the larger one count as
            // equal; the zero check prevents a 0/0 division.
            if (left == 0 && right == 0)
                return false;

            return (Math.Abs(left - right) / Math.Max(Math.Abs(left), Math.Abs(right))) > 0.00001;
        }

        public override PropertyName Name
        {
            get { return ControlNames.Exposure; }
        }

        public override CommonPropertyIDs Id
        {
            get { return CommonPropertyIDs.Exposure; }
        }

        public override bool Automatic
        {
            get { return _impl.Automatic; }
            set
            {
                _impl.Automatic = value;
            }
        }

        public bool Logarithmic
        {
            get { return true; }
        }

        public double DisplayScaling
        {
            get { return 1.0; }
        }

        /// <summary>
        /// Refresh this control's behaviour. 
        /// </summary>
        /// <remarks>
        /// A no- op for this control
        /// </remarks>
        public override void Refresh()
        {
            
        }

        /// <summary>
        /// Retrieve an up to date value from the camera and update this control as necessary.
        /// </summary>
        /// <remarks>
        /// This control relies on its dependency's refreshed behaviour
        /// </remarks>
        protected override void RetrieveValue()
        {
            int rawVal = _impl.Value;
            double dblVal = ToDbl(rawVal);
            
            // If the raw value, once scaled, is outside the range, it is read as an old
            // power-of-two exponent: 2^raw is converted to a raw count and written back.
            if (dblVal >= Minimum && dblVal <= Maximum)
            {
                _value = dblVal;
            }
            else if (rawVal <= _maxRaw)
            {
                // Use that to set the raw value and then read it back and don't 
                // worry about errors etc.
                double expMs = 1.0 * Math.Pow(2, rawVal);
                int newRawVal = ToInt(expMs);
                _impl.Value = newRawVal;
                _value = ToDbl(newRawVal);
            }
            else
                _value = dblVal;
        }

        /// <summary>
        /// Set a new value, in the control axis's offically supported format
        /// </summary>
        protected override void SetValue()
        {
            // After the write, the value is replaced by its truncated device value, so it reads
            // back exactly what was sent.
            int raw = ToInt(_value);
            _impl.Value = raw;
            _value = ToDbl(raw);
        }

        /// <summary>
        /// Try to parse a value in double format
        /// </summary>
        /// <param name="text">The value to try parsing</param>
        /// <returns>Either the parsed value, or null for failure</returns>
        public override double? TryParse(string text)
        {
            return text.ParseDouble();
        }

        /// <summary>
        /// For the exposure axis controls, we need to be able to readjust the limits after the fact
        /// </summary>
        /// <param name="i"></param>
        public void SetMinimumExposure(double i)
        {
            // The new minimum is clamped to the maximum, and the current value is raised to meet
            // it if it falls below.
            i = Math.Min(Maximum, i);
            Minimum = i;
            Value = Math.Max(Value, Minimum);
        }

        /// <summary>
        /// Current Exposure in Ms
        /// </summary>
        public double ExposureMs
        {
            // _value is in seconds, so 0.25 gives 250 ms.
            get { return _value * 1000.0; }
            set { Value = value / 1000.0; }
        }

        /// <summary>
        /// Get the Exposure value type
        /// </summary>
        public RawExposureValueType ExposureValueType
        {
            get { return RawExposureValueType.Microseconds; }
        }


        /// <summary>
        /// The finest resolution of exposure which can be controlled in ms
        /// </summary>
        /// <returns>The finest exposure resolution, measured in ms</returns>
        public double ResolutionMs
        {
            // This is one microsecond, the size of one device step.
            get { return 1.0/1000.0; }
        }
    }
}
