/*
 * Presents one analogue-gain scale that covers both normal and high conversion gain. Values at or
 * above a threshold switch the CG option on and divide the gain by a multiplier before sending it.
 * The range, threshold and multiplier are set only in Refresh; before that they are zero.
 */
using System;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class HybridGainFeature : IntFeatureBase
    {
        private readonly PelroliaCam _cam;
        private long _value;
        private double _cgainThreshold;
        private double _cgainMultiplier;

        public HybridGainFeature(PelroliaCam cam) : base(ControlNames.AnalogueGain, () => true)
        {
            _cam = cam;
        }

        public override void Refresh()
        {
            base.Refresh();
            _cgainThreshold = GetCgainThreshold();
            _cgainMultiplier = GetCgainMultipler();
            Initialize(_cam.GetExpoAGainRange());
            // Maximum is stretched by the multiplier to include the high-mode span; for example, a
            // camera maximum of 5000 with multiplier 2.0 gives 10000.
            Maximum = (long)(Maximum * _cgainMultiplier);
            var cg = _cam.GetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_CG);
            Value = (ushort)(_cam.ExpoAGain * (cg == 1 ? _cgainMultiplier : 1));
        }

        private double GetCgainMultipler()
        {
            return _cam.Id.displayname.Contains("294") ? 4.5 : 2.0;
        }

        private double GetCgainThreshold()
        {
            return _cam.Id.displayname.Contains("294") ? 9 : 2;
        }

        public override long Value
        {
            get => _value;
            set
            {
                ApplyValue(value);
                _value = value;
            }
        }

        public override void ApplyValue()
        {
            ApplyValue(_value);
        }

        private void ApplyValue(long value)
        {
            // The threshold is compared after scaling by 100. For names containing "294", a value
            // of 900 turns CG on and sends 900 / 4.5 = 200.
            if (value >= _cgainThreshold * 100)
            {
                _cam.SetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_CG, 1);
                _cam.ExpoAGain = (ushort)(value / _cgainMultiplier);
            }
            else
            {
                _cam.SetOption(PelroliaCam.eOPTION.ALTAIRCAM_OPTION_CG, 0);
                _cam.ExpoAGain = (ushort)value;
            }
        }
    }
}
