/*
 * Exposes a vendor camera SDK to the RenreVia capture framework. The enumerator opens each camera
 * index in turn to read its name and sensor, and it supplies a capture provider that builds a
 * camera proxy for a given device. The resolution control ties width, height, binning and pan/tilt
 * offsets together: a binning change halves the reported sizes and locks width and height, a size
 * change re-clamps the pan and tilt ranges, and a pan or tilt edit sends a new region of interest
 * to the camera on a background task. ParamsLimits clamps pixel clock and HB values against fixed
 * bounds and the current feature values, and temperature is read live from the sensor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.Interfaces;
using RenreVia.Base.PropertyControls;
using RenreVia.Base.Utilities;
using ControlNames = RenreVia.Base.ControlNames;
using LorneLor;
using Logger = RenreVia.Base.Utilities.Logger;

namespace RenreVia.Cameras.BriroBex
{
    public class briroBexDeviceEnumerator : SimpleDeviceEnumerator
    {
        public override string ProviderDescription
        {
            get { return "briroBex Cameras"; }
        }

        public override ICaptureProvider CreateCaptureProvider()
        {
            return new briroBexCaptureProvider();
        }

        /// <summary>
        /// Camera indices are 1-based, so for a count of 3 the loop opens 1, 2 and 3, and each
        /// index is stored as the DeviceTag. Each camera is opened only long enough to read its
        /// name and sensor ID. An exception stops enumeration and is logged, and the devices
        /// gathered before it are still returned.
        /// </summary>
        public override IEnumerable<DeviceTagData> GetDevices()
        {
            var list = new List<DeviceTagData>();
            try
            {
                var camera = new SDKWrapper.MyBriroBexCamera();

                int count = camera.MaxCamera();
                for (int i = 1; i <= count; i++)
                {
                    camera.OpenCamera(i);
                    list.Add(new DeviceTagData { DeviceEnumerator = this, DeviceName = camera.GetName() + ToSensorString(camera.SensorID()), DeviceTag = i });
                    camera.CloseCamera();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error enumerating briroBex cameras", null, true);
            }
            return list;
        }

        /// <summary>
        /// Keeps only the text after the last underscore of the enum member name, so a member named
        /// A_B_C gives " (C)". A name with no underscore is used whole, and a suffix of NONE adds
        /// nothing to the device name.
        /// </summary>
        private static string ToSensorString(ENUM_SENDOR_ID sensorID)
        {
            string name = sensorID.ToString().Split('_').Last();
            if (name == "NONE")
                return "";
            return " (" + name + ")";
        }
    }

    class briroBexCaptureProvider : SimpleCaptureProvider
    {
        public override string ProviderDescription
        {
            get { return "briroBex Cameras"; }
        }

        protected override ICameraProxy BuildCameraProxy(DeviceTagData dtd)
        {
            return new BriroBexCameraProxy(dtd);
        }
    }

    class BriroBexIntFeature : FeatureBase
    {
        protected SDKWrapper.MyBriroBexCamera _camera;

        public BriroBexIntFeature(SDKWrapper.MyBriroBexCamera camera, PropertyName name) : base(name)
        {
            _camera = camera;
        }

        /// <summary>
        /// The step is fixed at 1 and does not come from the camera.
        /// </summary>
        public long Step => 1;
    }

    class BriroBexResolutionControl : ResolutionPropertyControl
    {
        private readonly SDKWrapper.MyBriroBexCamera _camera;
        private readonly BinPropertyControl _binning;

        /// <summary>
        /// These hold the offsets last sent to the camera, so SetRect can skip SetROI when pan and
        /// tilt have not moved. Both start at 0, so a first request for (0,0) sends nothing.
        /// </summary>
        private int _lastvOff;
        private int _lasthOff;
        /// <summary>
        /// Serializes the background SetRect tasks, so two quick pan or tilt edits cannot
        /// interleave SetROI and InitCamera calls or race on the last-offset fields.
        /// </summary>
        private readonly object _roiLock = new object();


        /// <summary>
        /// _binning must be assigned before the pan and tilt features are built. Their constructors
        /// call Initialize, which reaches GetSize and GetSensorSize, and both of those read
        /// _binning.
        /// </summary>
        public BriroBexResolutionControl(SDKWrapper.MyBriroBexCamera camera, BinPropertyControl binning, IPreviewControl previewControl) : base(
            new WidthFeature(camera), new HeightFeature(camera), null, null, previewControl)
        {

            _binning = binning;
            _camera = camera;
            _pan = new PanFeature(this);
            PanControl = new IntPropertyControl(_pan, previewControl) { Id = CommonPropertyIDs.Pan };
            _tilt = new TiltFeature(this);
            TiltControl = new IntPropertyControl(_tilt, previewControl) { Id = CommonPropertyIDs.Tilt };
            Changed += OnChanged;
            PanControl.Changed += PanControl_Changed;
            TiltControl.Changed += TiltControl_Changed;
            _binning.Changed += BinningOnChanged;
        }

        private void BinningOnChanged(object sender, EventArgs eventArgs)
        {
            // Any binning other than "1x1" makes width and height read-only, because their sizes
            // are then derived by halving. The casts go through object, so they throw
            // InvalidCastException if either feature does not derive from IntFeatureBase.
            if (_binning.Value != "1x1")
            {
                ((IntFeatureBase)(object)_featHeight).Disable();
                ((IntFeatureBase)(object)_featWidth).Disable();
            }
            else
            {
                ((IntFeatureBase)(object)_featHeight).Enable();
                ((IntFeatureBase)(object)_featWidth).Enable();
            }
            // The size choices are rebuilt from the sensor size, which is halved whenever binning
            // is active.
            ReCalculateChoices(GetSensorSize());
        }

        private void TiltControl_Changed(object sender, EventArgs e)
        {
            SetRect();
        }

        /// <summary>
        /// The work runs as an unawaited task, so the caller returns at once and any exception
        /// inside the task never reaches it. Pan and tilt are read inside the lock. Only when
        /// either offset differs from the last one sent is the ROI set, using the current size
        /// (halved under binning), and the camera re-initialized.
        /// </summary>
        private void SetRect()
        {
            var task = new Task(
                () =>
                {
                    lock (_roiLock)
                    {
                        int newOff = (int)_pan.Value;
                        int newOff1 = (int)_tilt.Value;
                        if (newOff != _lasthOff || newOff1 != _lastvOff)
                        {
                            _lasthOff = newOff;
                            _lastvOff = newOff1;
                            _camera.SetROI(newOff, newOff1, this.GetSize().Width, GetSize().Height);
                            _camera.InitCamera(ENUM_RESOLUTION.Ultra_High);
                        }
                    }
                    
                });
            task.Start();
        }

        private void PanControl_Changed(object sender, EventArgs e)
        {
            SetRect();
        }

        public IntPropertyControl TiltControl { get; set; }

        public IntPropertyControl PanControl { get; set; }

        /// <summary>
        /// After a resolution change, the pan and tilt ranges are recomputed so that the offset
        /// plus the size still fits the sensor, and the current offsets are lowered to the new
        /// maximum if needed.
        /// </summary>
        private void OnChanged(object sender, EventArgs eventArgs)
        {
            ((PanFeature)(object)_pan).Initialize();
            ((TiltFeature)(object)_tilt).Initialize();
        }

        /// <summary>
        /// Under binning, integer division halves the size, so 1281x961 becomes 640x480.
        /// </summary>
        public override Size GetSize()
        {
            var size = base.GetSize();
            if (_binning.Value != "1x1")
                return new Size(size.Width/2, size.Height/2);
            return size;
        }
        /// <summary>
        /// Both sizes are halved the same way, so under binning the pan range is the halved sensor
        /// width minus the halved frame width.
        /// </summary>
        public override Size GetSensorSize()
        {
            var size = base.GetSensorSize();
            if (_binning.Value != "1x1")
                return new Size(size.Width / 2, size.Height / 2);
            return size;
        }
    }

    class PanFeature : FeatureBase, IIntFeature
    {
        private readonly BriroBexResolutionControl _resoltionControl;
        public PanFeature(BriroBexResolutionControl resoltionControl) : base(ControlNames.Pan)
        {
            _resoltionControl = resoltionControl;
            // Initialize runs before Step is set. Step has only a getter, so it can be assigned
            // only in this constructor. For a sensor 1920 wide and a frame 1280 wide, pan runs
            // from 0 to 640.
            Initialize();
            Step = 2;
        }

        public void Initialize()
        {
            var size = _resoltionControl.GetSize();
            var sensorSize = _resoltionControl.GetSensorSize();
            Minimum = 0;
            Maximum = (sensorSize.Width - size.Width);
            Value = Math.Min(Value, Maximum);
        }

        public long Minimum { get; private set; }
        public long Maximum { get; private set; }
        public long Value { get; set; }
        public long Step { get; }
    }

    class TiltFeature : FeatureBase, IIntFeature
    {
        private readonly BriroBexResolutionControl _resoltionControl;
        public TiltFeature(BriroBexResolutionControl resoltionControl) : base(ControlNames.Tilt)
        {
            _resoltionControl = resoltionControl;
            // This is the vertical counterpart of PanFeature. For a sensor 1080 high and a frame
            // 720 high, tilt runs from 0 to 360.
            Initialize();
            Step = 2;
        }

        public void Initialize()
        {
            var size = _resoltionControl.GetSize();
            var sensorSize = _resoltionControl.GetSensorSize();
            Minimum = 0;
            Maximum = (sensorSize.Height - size.Height);
            Value = Math.Min(Value, Maximum);
        }

        public long Minimum { get; private set; }
        public long Maximum { get; private set; }
        public long Value { get; set; }
        public long Step { get; }
    }

    class IntFeatureBase : FeatureBase, IIntFeature
    {
        protected SDKWrapper.MyBriroBexCamera _camera;

        protected IntFeatureBase(PropertyName name, SDKWrapper.MyBriroBexCamera camera) : base(name)
        {
            _camera = camera;
        }

        public long Minimum { get; protected set; }
        public long Maximum { get; protected set; }
        public long Value { get; set; }
        public long Step { get; protected set; }

        /// <summary>
        /// Only writability is toggled. Minimum, Maximum and Value are left as they are.
        /// </summary>
        public void Enable()
        {
            base.IsWritable = true;
        }

        public void Disable()
        {
            base.IsWritable = false;
        }
    }

    class ParamsLimits
    {
        private readonly IIntFeature _pixClockFeature;
        private readonly HBFeature _hbFeature;

        private const int _minHB = 370;
        private const int _maxHB = 65000;
        private const int _minPixClock = 1;
        private const int _maxPixClock = 48;


        public ParamsLimits(IIntFeature pixClockFeature, HBFeature hbFeature)
        {
            _pixClockFeature = pixClockFeature;
            _hbFeature = hbFeature;
        }

        /// <summary>
        /// The order of checks matters. A target above 48 returns 48 even when the current feature
        /// value is lower. Otherwise the target is capped at the current pixel clock value and then
        /// raised to at least 1. With a current value of 24, a target of 30 gives 24, 60 gives 48,
        /// and 0 gives 1.
        /// </summary>
        public ushort EnsurePixClockInRange(ushort targetPixClock)
        {
            if (targetPixClock > _maxPixClock)
                return _maxPixClock;
            if (targetPixClock > _pixClockFeature.Value)
                return (ushort)_pixClockFeature.Value;
            if (targetPixClock < _minPixClock)
                return _minPixClock;
            return targetPixClock;
        }

        /// <summary>
        /// A target above 65000 returns 65000 at once. In manual mode the target is raised to the
        /// current HB value, and finally it is raised to at least 370. In manual mode with a value
        /// of 500, a target of 400 gives 500. In auto mode, a target of 100 gives 370.
        /// </summary>
        public ushort EnsureHbInRange(ushort targetHb)
        {
            if (targetHb > _maxHB)
                return _maxHB;
            if (!_hbFeature.Auto && targetHb < _hbFeature.Value)
                targetHb = (ushort)_hbFeature.Value;
            if (targetHb < _minHB)
                return _minHB;
            return targetHb;
        }

        public ushort MaxPixClock => _maxPixClock;

        public ushort MinHb => _minHB;

        public ushort MinPixClock => _minPixClock;

        public ushort MaxHb => _maxHB;
    }

    /// <summary>
    /// The range is fixed at -50 to 50. Value queries the camera on every read, and its setter
    /// discards whatever is written.
    /// </summary>
    class TemperatureFeature : FeatureBase, IDoubleFeature
    {
        private readonly SDKWrapper.MyBriroBexCamera _camera;

        public TemperatureFeature(SDKWrapper.MyBriroBexCamera camera) : base(ControlNames.Temperature)
        {
            _camera = camera;
        }
        public double Minimum
        {
            get { return -50; }
        }

        public double Maximum
        {
            get { return 50; }
        }

        public double Value
        {
            get
            {
                return _camera.GetSensorTemperature();
            }
            set { }
        }

        public long Step
        {
            get { return 1; }
        }

    }

    /// <summary>
    /// Width starts at the full image width reported by the camera and can go down to a quarter of
    /// it by integer division, so 2048 gives a range of 512 to 2048.
    /// </summary>
    class WidthFeature : IntFeatureBase
    {
        public WidthFeature(SDKWrapper.MyBriroBexCamera camera) : base(ControlNames.Dummy, camera)
        {
            Maximum = _camera.GetImageWidth();
            Minimum = Maximum / 4;
            Value = Maximum;
            Step = 1L;
        }

    }

}
