/*
 * Integer properties for the device. Black level and vertical blank read and write the device
 * directly. Horizontal blank and pixel clock only store a value and raise Changed, leaving the
 * frame settings controller to write the device. Horizontal blank also acts as an auto switch, and
 * the height feature spans a quarter of the image height up to the full height.
 */
using System;
using System.Linq;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.BriroBex.SDKWrapper;

namespace RenreVia.Cameras.BriroBex
{
    internal class BlackLevelFeature : BriroBexIntFeature, IIntFeature
    {
        public BlackLevelFeature(MyBriroBexCamera camera) : base(camera, ControlNames.BlackLevel)
        {
        }

        public long Minimum => 0;
        public long Maximum => 100;

        public long Value
        {
            get => _camera.GetBlackLevel();
            set => _camera.SetBlackLevel( (byte)value);
        }
    }

    internal class HBFeature : BriroBexIntFeature, IIntFeature, IBoolSwitch
    {
        private long _value;
        public event EventHandler<CameraPropertyChangedEventArgs> Changed;
        public event EventHandler<EventArgs> AutoChanged;

        public HBFeature(MyBriroBexCamera camera) : base(camera, ControlNames.HorizontalBlank)
        {
            Auto = true;
            _value = _camera.GetHB();
        }

        public long Minimum => 200;
        public long Maximum => 5000;

        public long Value
        {
            get => _value;
            set
            {
                // Setting an equal value raises no event, so it causes no recalculation.
                if (value != _value)
                {
                    var e = new CameraPropertyChangedEventArgs(_value, value);
                    _value = value;
                    Changed?.Invoke(this, e);
                }
            }
        }

        public bool Enabled => true;

        /// <summary>
        /// Explicit interface member exposing the auto switch, separate from the numeric Value.
        /// </summary>
        bool IBoolSwitch.Value
        {
            get => Auto;
            set
            {
                if (Auto != value)
                {
                    Auto = value;
                    // Turning auto off reloads the device's current Hb, so later manual edits
                    // start from the value the controller last wrote.
                    AutoChanged?.Invoke(this, null);
                    if (!Auto)
                    {
                        // from now on, user-supplied values count.
                        _value = _camera.GetHB();
                    }
                }
            }
        }

        public bool Auto { get; private set; }
    }

    internal class VBFeature : BriroBexIntFeature, IIntFeature
    {
        public VBFeature(MyBriroBexCamera camera) : base(camera, ControlNames.VerticalBlank)
        {
        }

        public long Minimum => 20;
        public long Maximum => 200;
         

        public long Value
        {
            get => _camera.GetVB();
            set
            {
                _camera.SetVB( (ushort)value);
            }
        }
    }

    internal class PixelClockFeature : BriroBexIntFeature, IIntFeature
    {
        private long _value;
        public event EventHandler<CameraPropertyChangedEventArgs> Changed;

        public PixelClockFeature(MyBriroBexCamera camera) : base(camera, ControlNames.PixelClock)
        {
            // The controller sets the clock to 40 before creating this feature, so the initial
            // value is whatever the device reports after that.
            _value = camera.GetPixClock();
        }

        public long Minimum => 20;
        public long Maximum => 48;

        public long Value
        {
            get => _value;
            set
            {
                if (value != _value)
                {
                    var e = new CameraPropertyChangedEventArgs(_value, value);
                    _value = value;
                    Changed?.Invoke(this, e);
                }
            }
        }
    }

    internal class HeightFeature : IntFeatureBase
    {
        public HeightFeature(MyBriroBexCamera camera) : base(ControlNames.Dummy, camera)
        {
            _camera = camera;
            Maximum = _camera.GetImageHeight();
            // Integer division sets the minimum, so a 1200-line image gives a range of 300 to
            // 1200.
            Minimum = Maximum / 4;
            Value = Maximum;
            Step = 1;
        }
    }
}
