/*
 * Keeps the camera's black-level option in a cached int. Its maximum is chosen from the effective
 * bit depth, and the option is written to the camera whenever the value changes or ApplyValue
 * runs.
 */
using System;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    /// <summary>
    /// Special implementation of IntFeature for black level, which depends on the current
    /// effective bit depth selected.
    /// </summary>
    internal class BlackLevelIntFeature : IntFeatureBase
    {
        private readonly PelroliaCam _cam;
        private int _value;
        private int _effectiveBitDepth;

        public BlackLevelIntFeature(PelroliaCam cam, int effectiveBitDepth) :
            base(ControlNames.BlackLevel, () => true)
        {
            _cam = cam;
            _effectiveBitDepth = effectiveBitDepth;
            Initialize(new PelroliaCam.Range(0, GetMaxBlackLevel(), 0));
            _value = _cam.GetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_BLACKLEVEL);
        }

        /// <summary>
        /// The maximum grows fourfold for every two extra bits; for example, 10-bit gives 124 = 31
        /// x 4. Depth 0 shares the 8-bit limit, and any unlisted depth gets 7936.
        /// </summary>
        private long GetMaxBlackLevel()
        {
            switch (_effectiveBitDepth)
            {
                case 0:     // 0 = use cam.BitDepth value 
                case 8: return 31;
                case 10: return 124;
                case 12: return 496;
                case 14: return 1984;
                default: return 7936;
            }
        }

        public override long Value
        {
            get => _value ;
            set
            {
                if (_value != value)
                {
                    _value = (int) value;
                    _cam.SetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_BLACKLEVEL, (int)value);
                }
            }
        }

        public override void ApplyValue()
        {
            _cam.SetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_BLACKLEVEL, _value);
        }

        public override void Refresh()
        {
            // Clamping through the Value setter also writes the option to the camera when the old
            // value was above the new maximum.
            Maximum = GetMaxBlackLevel();
            //if current value is out of range, limit it
            Value = Math.Min(Value, GetMaxBlackLevel());
        }

        /// <summary>
        /// Only stores the depth; the new Maximum and the clamped Value take effect at the next
        /// Refresh.
        /// </summary>
        public void SetEffectiveBitDepth(int effectiveBitDepth)
        {
            _effectiveBitDepth = effectiveBitDepth;
        }
    }
}
