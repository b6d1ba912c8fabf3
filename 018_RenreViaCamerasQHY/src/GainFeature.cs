using System;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;

namespace RenreVia.Cameras.QHY
{
    /// <summary>
    /// Work-around for cameras that cannot reliably read back gain values.
    /// </summary>
    internal class GainFeature : IntFeature
    {
        private bool _badReadback;

        public GainFeature(PropertyName name, Camera camera, CONTROL_ID id) : base(name, camera, id)
        {

        }

        public override void Refresh()
        {
            if (_badReadback) return;
            base.Refresh();
        }

        protected override void SetValue(long value)
        {
            // Errors from the set call are swallowed so the readback check still runs and decides
            // whether the value was applied.
            try
            {
                // Some cameras return an error from SetGain type commands even though it works!
                base.SetValue(value);
            }
            catch (Exception)
            {
            }
            // Readback is checked only until the first mismatch; after that Refresh is skipped so
            // the feature keeps the value it was set to.
            if (!_badReadback)
            {
                var read = (long)_camera.GetControl(_id);
                if (value != read)
                {
                    Logger.Info(
                        $"QHY gain control not reading back correctly - expected {value}, got {read}. Disabling refresh. ");
                    _badReadback = true;
                }
            }
        }
    }
}
