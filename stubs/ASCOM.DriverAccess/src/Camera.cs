// Stands in for ASCOM.DriverAccess.Camera (ASCOM.DriverAccess.dll): a simulated 16-bit monochrome
// camera. An exposure lasts its duration and then gives an ImageArray (int[NumX, NumY]) of the
// region and binning set, made from a fixed star field: signal grows with exposure time and gain,
// binned pixels add up, with shot and read noise, a sky brighter toward the bottom right, and dark
// current that falls as the cooled sensor cools. A camera registered under ListedGainsProgId (by
// Profile.Register) is another driver, simulated alike, that offers its gain as a list of names.
// No hardware, no COM.
using System;
using System.Collections;
using System.Diagnostics;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    public class Camera : ICameraV2, IDisposable
    {
        private const int Width = 1280;
        private const int Height = 960;
        private const double Ambient = 20.0;          // degrees C
        private const double MaxCooling = 40.0;       // degrees below ambient
        private const double CoolingTimeConstant = 2.0; // seconds
        private const double ReadNoise = 5.0;         // electrons
        private const double SkyFlux = 30.0;          // electrons per second per pixel

        private readonly object _lock = new object();
        private readonly Random _random = new Random(1);
        private readonly double[,] _stars;            // x, y, electrons per second
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        public const string ListedGainsProgId = "ASCOM.StandIn.ListedGainsCamera";
        private readonly ArrayList _gains;

        private bool _connected;
        private short _binX = 1;
        private short _binY = 1;
        private short _gain;

        private CameraStates _state = CameraStates.cameraIdle;
        private double _exposureStart;
        private double _exposureDuration;
        private bool _light;
        private int[,] _image;

        private bool _coolerOn;
        private double _setTemperature = -10;
        private double _ccdTemperature = Ambient;
        private double _lastThermalUpdate;

        public Camera(string progId)
        {
            DriverCheck.Registered("Camera", progId);
            if (string.Equals(progId, ListedGainsProgId, StringComparison.OrdinalIgnoreCase))
                _gains = new ArrayList {"Low", "Medium", "High"};
            var field = new Random(42);
            _stars = new double[40, 3];
            for (var i = 0; i < _stars.GetLength(0); i++)
            {
                _stars[i, 0] = field.NextDouble() * Width;
                _stars[i, 1] = field.NextDouble() * Height;
                _stars[i, 2] = 200 * Math.Pow(100, field.NextDouble());
            }
        }

        /// <summary>
        /// Only sets a flag and never fails, where ASCOM's DriverAccess.Camera passes the change to
        /// its driver.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set => _connected = value;
        }

        public string Description => "Simulated monochrome camera (ASCOM stand-in)";
        public string DriverInfo => _gains == null ? "ASCOM Camera V2 simulator stand-in" : "ASCOM camera stand-in with listed gains";

        public void SetupDialog()
        {
            // The simulated camera has nothing to set up.
        }

        public string SensorName => "SIM1280M";
        public SensorType SensorType => SensorType.Monochrome;
        public int CameraXSize => Width;
        public int CameraYSize => Height;
        public double PixelSizeX => 3.75;
        public double PixelSizeY => 3.75;
        public int MaxADU => 65535;
        public double FullWellCapacity => 20000;

        public short BayerOffsetX => throw new PropertyNotImplementedException("BayerOffsetX: the sensor is monochrome");
        public short BayerOffsetY => throw new PropertyNotImplementedException("BayerOffsetY: the sensor is monochrome");

        /// <summary>Without asymmetric binning, setting one axis's binning sets the other's too.</summary>
        public short BinX
        {
            get => _binX;
            set => _binX = _binY = CheckBin(value);
        }

        public short BinY
        {
            get => _binY;
            set => _binX = _binY = CheckBin(value);
        }

        public short MaxBinX => 4;
        public short MaxBinY => 4;
        public bool CanAsymmetricBin => false;

        /// <summary>The region read out, in binned pixels.</summary>
        public int NumX { get; set; } = Width;
        public int NumY { get; set; } = Height;
        public int StartX { get; set; }
        public int StartY { get; set; }

        public short Gain
        {
            get => _gain;
            set
            {
                var max = _gains == null ? GainMax : _gains.Count - 1;
                if (value < 0 || value > max)
                    throw new InvalidValueException($"Gain {value} is outside 0..{max}");
                _gain = value;
            }
        }

        public short GainMin => _gains == null ? (short)0 : throw new PropertyNotImplementedException("GainMin: this camera lists its gains (Gains)");
        public short GainMax => _gains == null ? (short)100 : throw new PropertyNotImplementedException("GainMax: this camera lists its gains (Gains)");
        public ArrayList Gains => _gains ?? throw new PropertyNotImplementedException("Gains: this camera gives its gain as a range (GainMin..GainMax)");

        public double ExposureMin => 0.001;
        public double ExposureMax => 3600;
        public double ExposureResolution => 0.001;

        public void StartExposure(double duration, bool light)
        {
            DriverCheck.Connected(_connected, nameof(StartExposure));
            if (duration < ExposureMin || duration > ExposureMax)
                throw new InvalidValueException($"Exposure of {duration} s is outside {ExposureMin}..{ExposureMax} s");
            if (NumX < 1 || NumY < 1 || StartX < 0 || StartY < 0
                || (StartX + NumX) * _binX > Width || (StartY + NumY) * _binY > Height)
                throw new InvalidValueException($"Region {StartX},{StartY} {NumX}x{NumY} at bin {_binX}x{_binY} is outside the sensor");
            lock (_lock)
            {
                if (_state != CameraStates.cameraIdle)
                    throw new InvalidOperationException("An exposure is already in progress");
                _image = null;
                _light = light;
                _exposureDuration = duration;
                _exposureStart = _clock.Elapsed.TotalSeconds;
                _state = CameraStates.cameraExposing;
            }
        }

        public bool CanStopExposure => true;

        /// <summary>Ends the exposure now; the image holds the light gathered so far.</summary>
        public void StopExposure()
        {
            lock (_lock)
            {
                if (_state != CameraStates.cameraExposing) return;
                _exposureDuration = _clock.Elapsed.TotalSeconds - _exposureStart;
                Update();
            }
        }

        public bool CanAbortExposure => true;

        /// <summary>Ends the exposure now, with no image.</summary>
        public void AbortExposure()
        {
            lock (_lock)
            {
                _state = CameraStates.cameraIdle;
                _image = null;
            }
        }

        /// <summary>
        /// The state goes straight from cameraExposing back to cameraIdle once the time is up, and
        /// the image is made inside whichever call first notices that. It never reports the reading
        /// or download states a real camera may pass through.
        /// </summary>
        public CameraStates CameraState
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(CameraState));
                lock (_lock)
                {
                    Update();
                    return _state;
                }
            }
        }

        public bool ImageReady
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(ImageReady));
                lock (_lock)
                {
                    Update();
                    return _image != null;
                }
            }
        }

        public object ImageArray
        {
            get
            {
                DriverCheck.Connected(_connected, nameof(ImageArray));
                lock (_lock)
                {
                    Update();
                    return _image ?? throw new InvalidOperationException("No image is ready");
                }
            }
        }

        public bool CoolerOn
        {
            get => _coolerOn;
            set
            {
                UpdateTemperature();
                _coolerOn = value;
            }
        }

        public bool CanSetCCDTemperature => true;

        public double SetCCDTemperature
        {
            get => _setTemperature;
            set
            {
                if (value < -50 || value > 50)
                    throw new InvalidValueException($"Set temperature {value} is outside -50..50");
                UpdateTemperature();
                _setTemperature = value;
            }
        }

        public double CCDTemperature
        {
            get
            {
                UpdateTemperature();
                return Math.Round(_ccdTemperature, 1);
            }
        }

        /// <summary>
        /// Fixed at the 20 degree ambient however hard the cooler works, where ASCOM's
        /// DriverAccess.Camera reports the driver's heat-sink reading.
        /// </summary>
        public double HeatSinkTemperature => Ambient;
        public bool CanGetCoolerPower => true;

        /// <summary>Percent: the power needed to hold the sensor this far below ambient.</summary>
        public double CoolerPower
        {
            get
            {
                UpdateTemperature();
                return _coolerOn ? Math.Round(100 * Math.Max(0, Ambient - _ccdTemperature) / MaxCooling, 1) : 0;
            }
        }

        public void Dispose()
        {
            _connected = false;
        }

        private short CheckBin(short value)
        {
            if (value < 1 || value > MaxBinX)
                throw new InvalidValueException($"Binning {value} is outside 1..{MaxBinX}");
            return value;
        }

        /// <summary>Finishes an exposure whose time is up. Call with _lock held.</summary>
        private void Update()
        {
            if (_state != CameraStates.cameraExposing) return;
            if (_clock.Elapsed.TotalSeconds - _exposureStart < _exposureDuration) return;
            _image = MakeImage();
            _state = CameraStates.cameraIdle;
        }

        private void UpdateTemperature()
        {
            var now = _clock.Elapsed.TotalSeconds;
            var goal = _coolerOn ? Math.Max(_setTemperature, Ambient - MaxCooling) : Ambient;
            _ccdTemperature += (goal - _ccdTemperature) * (1 - Math.Exp(-(now - _lastThermalUpdate) / CoolingTimeConstant));
            _lastThermalUpdate = now;
        }

        private int[,] MakeImage()
        {
            UpdateTemperature();
            // Gain runs from 1x to about 30x (0 to 30 dB); at 1x one electron is one ADU. Listed
            // gains spread over the same span.
            var gain = _gains == null ? _gain : _gain * 100.0 / (_gains.Count - 1);
            var aduPerElectron = Math.Pow(10, gain / 100.0 * 1.5);
            // Dark current doubles every 6 degrees, 0.5 e-/s at 20 C.
            var dark = 0.5 * Math.Pow(2, (_ccdTemperature - 20) / 6);
            var t = _exposureDuration;

            // Electrons gathered by each binned pixel; the sky is three times brighter at the
            // bottom right corner than at the top left.
            var electrons = new double[NumX, NumY];
            var sky = (_light ? SkyFlux : 0) * t * _binX * _binY;
            for (var x = 0; x < NumX; x++)
                for (var y = 0; y < NumY; y++)
                    electrons[x, y] = dark * t * _binX * _binY
                                      + sky * (1 + (double)(StartX + x) * _binX / Width + (double)(StartY + y) * _binY / Height);

            if (_light)
            {
                const double sigma = 1.6; // star size, unbinned pixels
                for (var s = 0; s < _stars.GetLength(0); s++)
                {
                    var sx = _stars[s, 0];
                    var sy = _stars[s, 1];
                    var total = _stars[s, 2] * t;
                    for (var ux = (int)(sx - 4 * sigma); ux <= (int)(sx + 4 * sigma); ux++)
                        for (var uy = (int)(sy - 4 * sigma); uy <= (int)(sy + 4 * sigma); uy++)
                        {
                            var bx = ux / _binX - StartX;
                            var by = uy / _binY - StartY;
                            if (ux < 0 || uy < 0 || bx < 0 || by < 0 || bx >= NumX || by >= NumY) continue;
                            var r2 = (ux + 0.5 - sx) * (ux + 0.5 - sx) + (uy + 0.5 - sy) * (uy + 0.5 - sy);
                            electrons[bx, by] += total * Math.Exp(-r2 / (2 * sigma * sigma)) / (2 * Math.PI * sigma * sigma);
                        }
                }
            }

            var image = new int[NumX, NumY];
            var readNoise = ReadNoise * Math.Sqrt(_binX * _binY);
            for (var x = 0; x < NumX; x++)
                for (var y = 0; y < NumY; y++)
                {
                    var e = electrons[x, y];
                    e = Math.Min(e, FullWellCapacity * _binX * _binY);
                    var noisy = e + Gaussian() * Math.Sqrt(e + readNoise * readNoise);
                    image[x, y] = (int)Math.Max(0, Math.Min(MaxADU, noisy * aduPerElectron));
                }
            return image;
        }

        private double Gaussian()
        {
            var u1 = 1.0 - _random.NextDouble();
            var u2 = _random.NextDouble();
            return Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
        }
    }
}
