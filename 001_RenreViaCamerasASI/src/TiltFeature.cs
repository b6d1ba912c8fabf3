/*
 * Exposes the vertical start of the capture area (StartPos.Y) as an integer feature from 0 to the
 * binned resolution height minus the area height. Refresh reloads height and position from the
 * camera; it runs in the constructor and again on every change of the flip feature. With vertical
 * flip on, user values are mirrored against Maximum, and ValueChangedInternally is raised only
 * when the vertical flip state changes.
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
    internal sealed class TiltFeature : FeatureBase, IIntFeature, IValueFeature<long>
    {
        private readonly IBinInformation _binInformation;
        private readonly Camera _camera;

        public TiltFeature(IBinInformation binInformation, FlipFeature flip, Camera camera)
            : base(ControlNames.Tilt)
        {
            _binInformation = binInformation;
            _camera = camera;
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
                // Heights come from the last Refresh and Bin is read live; for example height
                // 3000, bin 2 and area height 800 give 3000/2 - 800 = 700.
                return _maxHeight / _binInformation.Bin - _height;
            }
        }

        private int _maxHeight;
        private int _height;

        public long Value
        {
            get
            {
                return _value;
            }
            set
            {
                // X is preserved and only Y is replaced; under flip the camera receives Maximum -
                // value, so Maximum 700 and value 50 write Y 650, while _value stays 50.
                int currentX = _camera.StartPos.X;
                int adjustedValue = (int)value;

                if (_flipped)
                {
                    adjustedValue = (int)(Maximum - adjustedValue);
                }

                _camera.StartPos = new Point(currentX, adjustedValue);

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

        private readonly FlipFeature _flip;

        public override void Refresh()
        {
            _maxHeight = _camera.Resolution.Height;
            _height = _camera.CaptureAreaInfo.Size.Height;
            // The camera Y is clamped into 0..Maximum before any mirroring, so the reported value
            // stays inside the advertised range.
            _value = Math.Min(Math.Max(0, _camera.StartPos.Y), Maximum);

            bool isFlipped = _flip.IsFlipV;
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
