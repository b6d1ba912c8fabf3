using System;
using System.Linq;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base
{
    /// <summary>
    /// The "Debayer Preview" choice for raw cameras: On or Off, and, unless onOffOnly is set, a
    /// forced Bayer pattern for cameras that report a colour sensor as mono or get the pattern
    /// wrong.
    /// </summary>
    public class DebayerControl : DiscreteValuePropertyControl
    {
        private const string On = "On";
        private const string Off = "Off";
        private const string ForcePrefix = "Force ";

        private static readonly ColourSpaceId[] _forcible =
        {
            ColourSpaceId.Bayer_RGGB, ColourSpaceId.Bayer_GRBG, ColourSpaceId.Bayer_GBRG, ColourSpaceId.Bayer_BGGR
        };

        private readonly IColourSpaceControl _colourControl;
        private readonly bool _onOffOnly;

        public DebayerControl(IColourSpaceControl colourControl, IPreviewControl previewControl, bool onOffOnly)
            : base(MakeMainFeature(onOffOnly), previewControl, false)
        {
            _colourControl = colourControl;
            _onOffOnly = onOffOnly;
        }

        private static IEnumFeature MakeMainFeature(bool onOffOnly)
        {
            var values = new[] { On, Off }.AsEnumerable();
            if (!onOffOnly)
                values = values.Concat(_forcible.Select(x => ForcePrefix + x.ToString().Substring("Bayer_".Length)));
            return new EnumFeature(ControlNames.DebayerPreview, values.ToList());
        }

        /// <summary>
        /// Offered while the camera delivers raw frames, or always when a pattern can be forced.
        /// </summary>
        public override bool Available => base.Available && (!_onOffOnly || _colourControl.ColourSpaceId.IsRaw());

        public bool ShouldDebayer => Available && Value != Off;

        public bool BoolValue => ShouldDebayer;

        /// <summary>
        /// The Bayer pattern chosen with a "Force" value, otherwise null (use the camera's own).
        /// </summary>
        public ColourSpaceId? ForcedColourSpace
        {
            get
            {
                var value = Value;
                if (value == null || !value.StartsWith(ForcePrefix, StringComparison.Ordinal))
                    return null;
                var name = "Bayer_" + value.Substring(ForcePrefix.Length);
                return _forcible.FirstOrDefault(x => x.ToString() == name);
            }
        }
    }
}
