/*
 * Exposes the horizontal start of the camera's capture area (StartPos.X) as an integer feature
 * from 0 to the room left by the binned resolution width minus the area width. Refresh re-reads
 * width and position from the camera; the constructor runs it once and reruns it on every
 * FlipFeature change. With horizontal flip on, the user value is mirrored against Maximum, and
 * ValueChangedInternally fires only when the flip state toggles.
 */
using System;
using System.Drawing;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    internal sealed class PanFeature : FeatureBase, IIntFeature, IValueFeature<long>
    {
        private readonly IBinInformation _binInformation;
        private readonly FlipFeature _flip;
        private readonly Camera _camera;

        public PanFeature(IBinInformation binInformation, FlipFeature flip, Camera camera)
            : base(ControlNames.Pan)
        {
            _camera = camera;
            _binInformation = binInformation;
            _flip = flip;

            _flip.ValueChanged += (sender, args) => Refresh();

            Refresh();
        }

        public long Minimum
        {
            get
            {
                return 0;
            }
        }

        public long Maximum
        {
            get
            {
                // Widths are the values cached by the last Refresh, while Bin is read on each
                // call; for example resolution width 4144, bin 2 and area width 1000 give 4144/2 -
                // 1000 = 1072.
                return _maxWidth / _binInformation.Bin - _width;
            }
        }

        private int _maxWidth;
        private long _width;

        public long Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Only X is written and the current Y is kept; when flipped the camera gets
                // Maximum - value, so Maximum 1072 and value 100 write X 972, while _value keeps
                // 100.
                int currentY = _camera.StartPos.Y;
                int adjustedValue = (int)value;

                if (_flipped)
                {
                    adjustedValue = (int)(Maximum - adjustedValue);
                }

                _camera.StartPos = new Point(adjustedValue, currentY);

                _value = value;
            }
        }

        private long _value;

        public long Step
        {
            get
            {
                return 2;
            }
        }

        public override void Refresh()
        {
            _maxWidth = _camera.Resolution.Width;
            _width = _camera.CaptureAreaInfo.Size.Width;
            // The camera X is clamped into 0..Maximum first, then turned into the mirrored user
            // view when flip is on.
            _value = Math.Min(Math.Max(0, _camera.StartPos.X), Maximum);

            bool isFlipped = _flip.IsFlipH;
            if (isFlipped)
            {
                _value = Maximum - _value;
            }

            if (isFlipped != _flipped)
            {
                _flipped = isFlipped;
                OnValueChangedInternally();
            }
        }

        private bool _flipped;

        public event EventHandler<EventArgs> ValueChangedInternally;

        private void OnValueChangedInternally()
        {
            var handler = ValueChangedInternally;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
