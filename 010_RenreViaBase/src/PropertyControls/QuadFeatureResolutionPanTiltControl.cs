/*
 * Implements IResolutionPanTiltControl over four separate integer features: width, height,
 * horizontal offset and vertical offset. Sizes and offsets are read live from the features' values
 * and limits, narrowed from long to int. Width and height are writable only when their features
 * are available, implemented and writable. Size validation and refresh add nothing beyond what the
 * features already enforce.
 */
using RenreVia.Base.Features;
using System.Drawing;

namespace RenreVia.Base.PropertyControls
{
    public class QuadFeatureResolutionPanTiltControl : IResolutionPanTiltControl
    {

        public IIntFeature _featHeight;

        public IIntFeature _featWidth;

        public IIntFeature _pan;

        public IIntFeature _tilt;

        public QuadFeatureResolutionPanTiltControl(IIntFeature featWidth,
            IIntFeature featHeight, IIntFeature pan, IIntFeature tilt)
        {
            _featWidth = featWidth;
            _featHeight = featHeight;
            _pan = pan;
            _tilt = tilt;
        }

        public Size MaximumSize
        {
            get
            {
                // Both sizes come from the features' current limits, so they follow any change in
                // those limits.
                return new Size((int) _featWidth.Maximum, (int) _featHeight.Maximum);
            }
        }

        public Size MinimumSize
        {
            get
            {
                return new Size((int) _featWidth.Minimum, (int) _featHeight.Minimum);
            }
        }

        public bool CanChangeHeight
        {
            get
            {
                return _featHeight.IsAvailable && _featHeight.IsImplemented && _featHeight.IsWritable;
            }
        }

        public bool CanChangeWidth
        {
            get
            {
                return _featWidth.IsAvailable && _featWidth.IsImplemented && _featWidth.IsWritable;
            }
        }

        public Size Size
        {
            get
            {
                return new Size((int) _featWidth.Value, (int) _featHeight.Value);
            }

            // Width is written before height.
            set
            {
                _featWidth.Value = value.Width;
                _featHeight.Value = value.Height;
            }
        }
        public bool HasPanTilt
        {
            get
            {
                // True only when both pan and tilt exist and are available, implemented
                // and writable.
                return _pan != null && _pan.IsAvailable && _pan.IsImplemented && _pan.IsWritable &&
                       _tilt != null && _tilt.IsAvailable && _tilt.IsImplemented && _tilt.IsWritable;
            }
        }

        /// <summary>
        /// The getter and setter use _pan and _tilt directly. NewResolutionPropertyControl checks
        /// HasPanTilt before writing here.
        /// </summary>
        public Point Offset
        {
            get
            {
                return new Point((int) _pan.Value, (int) _tilt.Value);
            }

            set
            {
                _pan.Value = value.X;
                _tilt.Value = value.Y;
            }
        }

        public int LoadOrder
        {
            get
            {
                return 0;
            }
        }


        /// <summary>
        /// Leaves the clamped values unchanged, so ProxySizeVerifier's result is the min/max clamp
        /// alone.
        /// </summary>
        public void ValidateSize(ref long width, ref long height)
        {
        }

        public void Refresh()
        {
        }
    }
}
