/*
 * Implements IResolutionPanTiltControl over width, height, pan and tilt features. It differs from
 * QuadFeatureResolutionPanTiltControl in its checks: width and height always report as changeable,
 * and pan/tilt counts as present whenever both features are non-null, whatever their availability
 * or writability.
 */
using RenreVia.Base.Features;
using System.Drawing;

namespace RenreVia.Base.PropertyControls
{
    public class ResolutionPanTiltControl:IResolutionPanTiltControl
    {
        private readonly IIntFeature _featWidth;
        private readonly IIntFeature _featHeight;
        private readonly IIntFeature _pan;
        private readonly IIntFeature _tilt;

        public ResolutionPanTiltControl(IIntFeature featWidth, IIntFeature featHeight, IIntFeature pan, IIntFeature tilt)
        {
            _featWidth = featWidth;
            _featHeight = featHeight;
            _pan = pan;
            _tilt = tilt;
        }
        /// <summary>
        /// Limits are read from the features on every call and narrowed to int.
        /// </summary>
        public Size MaximumSize
        {
            get
            {
                return new Size((int)_featWidth.Maximum, (int) _featHeight.Maximum);
            }
        }

        public Size MinimumSize
        {
            get
            {
                return new Size((int)_featWidth.Minimum, (int)_featHeight.Minimum);
            }
        }

        public bool CanChangeHeight
        {
            get
            {
                return true;
            }
        }

        public bool CanChangeWidth
        {
            get
            {
                return true;
            }
        }

        public Size Size
        {
            get
            {
                return new Size((int) _featWidth.Value, (int) _featHeight.Value);
            }

            set
            {
                _featWidth.Value = value.Width;
                _featHeight.Value = value.Height;
            }
        }
        /// <summary>
        /// Requires both offset features, so a device with only one of them reports no pan/tilt.
        /// </summary>
        public bool HasPanTilt
        {
            get
            {
                return _pan != null && _tilt != null;
            }
        }

        public Point Offset
        {
            get
            {
                return new Point((int)_pan.Value, (int)_tilt.Value);
            }

            set
            {
                _pan.Value = value.X;
                _tilt.Value = value.Y;
            }
        }

        /// <summary>
        /// A no-op. Sizes passed through ProxySizeVerifier are only clamped to the given bounds.
        /// </summary>
        public void ValidateSize(ref long width, ref long height)
        {
        }

        /// <summary>
        /// Nothing is cached, so there is nothing to reload; every property reads the features
        /// live.
        /// </summary>
        public void Refresh()
        {

        }

        public int LoadOrder
        {
            get
            {
                return 0;
            }
        }
    }
}
