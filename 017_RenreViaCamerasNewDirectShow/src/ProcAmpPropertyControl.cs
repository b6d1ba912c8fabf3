/*
 * Exposes one IAMVideoProcAmp image setting (brightness, contrast, hue, saturation, sharpness,
 * gamma, colour enable, white balance, backlight compensation or gain) as an integer control.
 * Refresh, which the constructor also runs, reads the driver's range, step, default and
 * auto/manual capabilities, then the current value. RetrieveValue and SetValue move _value and
 * _auto between the driver and this cache. A driver call counts as successful only when it returns
 * zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public sealed class ProcAmpPropertyControl : BaseIntPropertyControl
    {
        private readonly IAMVideoProcAmp _procAmp;
        private readonly VideoProcAmpProperty _property;

        #region Construction
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ProcAmpPropertyControl(IAMVideoProcAmp procAmp, VideoProcAmpProperty property)
        {
            _procAmp = procAmp;
            _property = property;
            // Both fields are assigned before Refresh runs, because Refresh reads them.
            Refresh();
        }

        public override CommonPropertyIDs Id
        {
            // Only Gain gets a specific id; every other property maps to Other.
            get { return _property == VideoProcAmpProperty.Gain ? CommonPropertyIDs.Gain : CommonPropertyIDs.Other; }
        }

        /// <summary>
        /// The Internal name describing the type of Property this control is displaying
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override PropertyName Name
        {
            get
            {
                switch (_property)
                {
                    case VideoProcAmpProperty.Brightness:
                        return ControlNames.Brightness;
                    case VideoProcAmpProperty.Contrast:
                        return ControlNames.Contrast;
                    case VideoProcAmpProperty.Hue:
                        return ControlNames.Hue;
                    case VideoProcAmpProperty.Saturation:
                        return ControlNames.Saturation;
                    case VideoProcAmpProperty.Sharpness:
                        return ControlNames.Sharpness;
                    case VideoProcAmpProperty.Gamma:
                        return ControlNames.Gamma;
                    case VideoProcAmpProperty.ColorEnable:
                        return ControlNames.ColourEnable;
                    case VideoProcAmpProperty.WhiteBalance:
                        return ControlNames.WhiteBalance;
                    case VideoProcAmpProperty.BacklightCompensation:
                        return ControlNames.BacklightCompensation;
                    case VideoProcAmpProperty.Gain:
                        return ControlNames.Gain;
                    default:
                        // Any other VideoProcAmpProperty value makes this getter throw.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Refresh our state
        /// </summary>
        public override void Refresh()
        {
            int maximum, min, step, defVal;
            VideoProcAmpFlags capFlags;
            // A non-zero HRESULT leaves the range and value untouched. There is no exception
            // handling here, so an exception from a driver call reaches the caller, including the
            // constructor.
            if (_procAmp.GetRange(_property, out min, out maximum, out step, out defVal, out capFlags) == 0)
            {
                Minimum = min;
                Maximum = maximum;
                Default = defVal;
                Step = step;
                // These only switch the capabilities on; a flag missing from capFlags does not
                // clear an earlier true.
                if ((capFlags & VideoProcAmpFlags.Auto) == VideoProcAmpFlags.Auto)
                    AutoAvailable = true;
                if ((capFlags & VideoProcAmpFlags.Manual) == VideoProcAmpFlags.Manual)
                    ManualAvailable = true;
                // Reads the value through the base class's RetrieveValueIfNotUpToDate rather than
                // by calling RetrieveValue directly.
                RetrieveValueIfNotUpToDate();
            }
        }

        #endregion

        /// <summary>
        /// Query the driver (if possible) to discover the current hardware values, and store them locally.
        /// </summary>
        protected override void RetrieveValue()
        {
            VideoProcAmpFlags flags;
            int val;
            if (_procAmp.Get(_property, out val, out flags) == 0)
            {
                _value = val;
                // The driver's Auto flag counts only if GetRange reported auto mode as available.
                _auto = (flags & VideoProcAmpFlags.Auto) == VideoProcAmpFlags.Auto && AutoAvailable;
            }
        }

        /// <summary>
        /// Set a new value
        /// </summary>
        protected override void SetValue()
        {
            // Brightness is written twice: first a value differing in the 8 bit, then, after 100
            // ms, the real one, so the final write always follows a different value; e.g. 50 is
            // preceded by 58, and 58 by 50.
            if (_property == VideoProcAmpProperty.Brightness)
            {
                Logger.LogIfFailed(_procAmp.Set(_property,
                                                  _value ^ 8,
                                                  _auto ? VideoProcAmpFlags.Auto : VideoProcAmpFlags.Manual));
                // The pause separates the two writes and blocks the calling thread.
                Thread.Sleep(100);
            }
            // Every property, brightness included, ends with a write of the cached value with a
            // single Auto or Manual flag; a failure is logged, not thrown.
            Logger.LogIfFailed(_procAmp.Set(_property, _value, _auto ? VideoProcAmpFlags.Auto : VideoProcAmpFlags.Manual));
        }
    }
}
