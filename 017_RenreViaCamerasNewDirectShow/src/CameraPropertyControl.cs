/*
 * Exposes one IAMCameraControl property (pan, tilt, zoom, exposure, roll, iris or focus) as an
 * integer control. Refresh, which the constructor also runs, asks the driver for the range, step
 * and default, and for whether auto and manual modes are supported. It then reads the current
 * value and auto state into the shared _value and _auto fields. SetValue writes those two fields
 * back in one Set call, with the Auto flag when _auto is set and the Manual flag otherwise. A
 * driver call counts as successful only when it returns zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DirectShowLib;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.NewDirectShow
{
    public class CameraPropertyControl : BaseIntPropertyControl
    {
        readonly IAMCameraControl _camera;
        private readonly CameraControlProperty _property;

        #region Construction

        /// <summary>
        /// Both fields are set before Refresh runs, because Refresh reads them and so does the Name
        /// used in its error log.
        /// </summary>
        public CameraPropertyControl(IAMCameraControl camera, CameraControlProperty property)
        {
            _camera = camera;
            _property = property;
            Refresh();
        }

        /// <summary>
        /// The internal name describing the type of Property this control is displaying.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override PropertyName Name
        {
            get
            {
                switch (_property)
                {
                    case CameraControlProperty.Pan:
                        return ControlNames.Pan;
                    case CameraControlProperty.Tilt:
                        return ControlNames.Tilt;
                    case CameraControlProperty.Zoom:
                        return ControlNames.Zoom;
                    case CameraControlProperty.Exposure:
                        return ControlNames.Exposure;
                    case CameraControlProperty.Roll:
                    case CameraControlProperty.Iris:
                    case CameraControlProperty.Focus:
                        // Roll, Iris and Focus have no dedicated name, so a fallback name is built
                        // from the enum member's text, e.g. "Focus".
                        return PropertyName.CreateFallback(_property.ToString(), true);
                    default:
                        // Any other CameraControlProperty value makes this getter throw.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override void Refresh()
        {
            try
            {
                int minimum, maximum, step, defVal;
                CameraControlFlags capFlags;
                // GetRange returns an HRESULT. Any result other than zero skips the update and
                // leaves the previous range and value in place, with nothing logged.
                if (_camera.GetRange(_property, out minimum, out maximum, out step, out defVal, out capFlags) == 0)
                {
                    Minimum = minimum; Maximum = maximum;
                    Default = defVal;
                    Step = step;
                    // These flags only ever switch AutoAvailable and ManualAvailable on; a
                    // capability missing from capFlags keeps its earlier setting, and only the
                    // catch below clears both.
                    if ((capFlags & CameraControlFlags.Auto) == CameraControlFlags.Auto)
                        AutoAvailable = true;
                    if ((capFlags & CameraControlFlags.Manual) == CameraControlFlags.Manual)
                        ManualAvailable = true;
                    // The value is read after AutoAvailable is set, because the auto state that
                    // RetrieveValueImpl stores depends on it.
                    RetrieveValue();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the driver calls is logged with the property name and marks
                // the control as supporting neither auto nor manual mode.
                Logger.Warn(ex, string.Format("Fetching info about {0}", Name));
                AutoAvailable = false;
                ManualAvailable = false;
            }
        }

        public override CommonPropertyIDs Id
        {
            get
            {
                switch (_property)
                {
                    case CameraControlProperty.Exposure: return CommonPropertyIDs.Exposure;
                    case CameraControlProperty.Pan: return CommonPropertyIDs.Pan;
                    case CameraControlProperty.Tilt: return CommonPropertyIDs.Tilt;
                    // Zoom, Roll, Iris and Focus have names of their own but all map to the
                    // generic Other id.
                    default: return CommonPropertyIDs.Other;
                }
            }

        }
        #endregion

        /// <summary>
        /// Delegates to RetrieveValueImpl, which overwrites _value and _auto only when the driver's
        /// Get returns zero; on failure the cached values stay as they were.
        /// </summary>
        protected override void RetrieveValue()
        {
            RetrieveValueImpl();
        }

        private void RetrieveValueImpl()
        {
            {
                CameraControlFlags capFlags;
                int val;
                if (_camera.Get(_property, out val, out capFlags) == 0)
                {
                    _value = val;
                    // The driver's auto flag only turns auto on when auto is also available; a
                    // manual reading turns _auto off.
                    _auto = (capFlags & CameraControlFlags.Auto) == CameraControlFlags.Auto && AutoAvailable;
                }
            }
        }

        /// <summary>
        /// Sends the cached _value with exactly one of the Auto or Manual flags. A failing HRESULT
        /// is logged rather than thrown, and the cache is not re-read afterwards.
        /// </summary>
        protected override void SetValue()
        {
            int val = _value;
            CameraControlFlags flags = _auto
                                           ? CameraControlFlags.Auto
                                           : CameraControlFlags.Manual;
            Logger.LogIfFailed(_camera.Set(_property, val, flags));
        }
    }
}
