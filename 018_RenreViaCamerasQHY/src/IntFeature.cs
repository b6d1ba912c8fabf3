/*
 * Wraps one numeric camera control as an integer feature with a range, step and cached value.
 * Availability comes from a related presence control, RefreshImpl pulls range, step and current
 * value from the camera, and the Value setter writes through SetValue before updating the cache.
 * Some controls get their range patched after reading.
 */
using System.Threading;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    internal class IntFeature : FeatureBase, IIntFeature
    {
        protected readonly CONTROL_ID _id;
        private long _value;

        protected Camera _camera;

        public IntFeature(PropertyName name, Camera camera, CONTROL_ID id) : base(name)
        {
            _camera = camera;
            _id = id;

            // If the feature is unavailable RefreshImpl reads nothing, so Minimum, Maximum, Step
            // and the cache stay at zero and the PWM fixup is skipped.
            IsAvailable = _camera.IsControlAvailable(PresenceIndicationControl(id));
            if (!RefreshImpl()) return;

            // fixups for various capabilities
            if (id == CONTROL_ID.CONTROL_MANULPWM)
            {
                Minimum = 0;
                Maximum = 255;
                _value = 0;
            }
        }

        private bool RefreshImpl()
        {
            if (!IsAvailable) return false;

            // The SDK reports range and step as doubles; each is truncated toward zero when cast
            // to long.
            var mms = _camera.GetControlMinMaxStep(_id); double minimum = mms.Item1, maximum = mms.Item2, step = mms.Item3;
            Minimum = (long)minimum;
            Maximum = (long)maximum;
            Step = (long)step;
            _value = (long)_camera.GetControl(_id);

            // HIghest cooling value returned for cameras without cooler is 0, which would make the minimum -50, max 30!
            if (_id == CONTROL_ID.CONTROL_COOLER)
            {
                Logger.Info($"CoolerRange: {Minimum}-{Maximum} step {Step}");
                // Example: a reported range of 0 to 0 is replaced by -50 to 30.
                if (Maximum <= Minimum)
                {
                    Minimum = -50;
                    Maximum = 30;
                }
            }

            Logger.Verbose(VerboseType.General, () =>
            {
                return ($"Refresh Property {Name.DisplayName}: {_value} ({Minimum}-{Maximum}:{Step})");
            });
            return true;
        }


        public override void Refresh()
        {
            // Values are reread from the camera before the base refresh runs.
            RefreshImpl();
            base.Refresh();
        }

        /// <summary>
        /// Mostly ID and PWM levels map, but the current PWM is actually controlled by the Cooling level.
        /// </summary>
        private static CONTROL_ID PresenceIndicationControl(CONTROL_ID id)
        {
            if (id == CONTROL_ID.CONTROL_CURPWM || id == CONTROL_ID.CONTROL_MANULPWM)
                return CONTROL_ID.CONTROL_COOLER;
            return id;
        }


        public long Minimum { get; private set; }
        public virtual long Maximum { get; private set; }

        public long Value
        {
            get => _value;
            set
            {
                // If SetValue throws, the cached value keeps its old content.
                SetValue(value);
                _value = value;
            }
        }

        protected virtual void SetValue(long value)
        {
            _camera.SetControl(_id, value);
            Logger.Verbose(VerboseType.General, () => ($"Set value of QHY camera parameter {Name.DisplayName} to {value}"));
            // Each write blocks the calling thread for 50 ms after the SDK call.
            Thread.Sleep(50);
        }

        public long Step { get; private set; }
    }
}
