using System;
using static RenreVia.Cameras.QHY.QHYSDK;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.QHY
{
    /// <summary>
    /// Offset feature needs to factor in the data depth to limit the values.
    /// </summary>
    internal class OffsetFeature : IntFeature
    {
        private readonly Func<bool> _isMoreThan8BitSource;
        private int _offsetMax;

        public OffsetFeature(Func<bool> isMoreThan8BitSource, PropertyName name, Camera camera, CONTROL_ID id) : base(name, camera, id)
        {
            _isMoreThan8BitSource = isMoreThan8BitSource;
        }

        /// <summary>
        /// The upper bound depends on the bit depth and is applied only after Refresh has set
        /// _offsetMax; before that the limit is zero.
        /// </summary>
        public override long Maximum => Math.Min(base.Maximum, _offsetMax);

        public override void Refresh()
        {
            // This override does not call the base Refresh, so the camera range and value are
            // never re-read after construction.
            _offsetMax = _isMoreThan8BitSource() ? 4096 : 256;
        }
    }
}
