using System;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// Shows the colour space of an ASCOM camera (from its sensor type or a test exposure, and its
    /// maximum ADU) and gives it to the frames; Refresh rereads it from the driver.
    /// </summary>
    internal class AscomColourSpacePropertyControl : DiscreteValuePropertyControl, IColourSpaceControl
    {
        private readonly AscomColourSpaceFeature _feature;

        public AscomColourSpacePropertyControl(Func<ColourSpace> getColourSpace, IPreviewControl previewControl)
            : this(new AscomColourSpaceFeature(getColourSpace), previewControl)
        {
        }

        private AscomColourSpacePropertyControl(AscomColourSpaceFeature feature, IPreviewControl previewControl)
            : base(feature, previewControl, true)
        {
            _feature = feature;
            Id = CommonPropertyIDs.ColourSpace;
        }

        public IColourSpace GetCurrentColourSpace() => _feature.Current;

        public IColourSpace GetColourSpaceFor(string value) => value == _feature.Current.Name ? _feature.Current : null;

        public ColourSpaceId ColourSpaceId => _feature.Current.ColourSpaceId;
        public int BytesPerPixel => _feature.Current.BytesPerPixelElement * _feature.Current.ColorPlanes;
        public int BytesPerPixelElement => _feature.Current.BytesPerPixelElement;
        public int ColorPlanes => _feature.Current.ColorPlanes;
        public bool IsPacked => _feature.Current.IsPacked;
        public int BitDepth => _feature.Current.BitDepth;
        public int EffectiveBitDepth => _feature.Current.EffectiveBitDepth;
        public string ColourSpaceName => _feature.Current.ColourSpaceName;
    }
}
