// Stands in for xiApi.NET's xiCam (XIMEA camera API): a plain simulated camera, no hardware.
// One device, "xiSim MQ013MG", 1280x1024 8-bit mono; parameters are kept by name ("width",
// "width:min", "exposure" in microseconds ...) and GetImage fills the bitmap from exposure and gain.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace xiApi.NET
{
    public class xiCam
    {
        private const int SensorWidth = 1280, SensorHeight = 1024;
        private readonly Dictionary<string, double> _params = new Dictionary<string, double>();
        private readonly Random _noise = new Random(1);
        private bool _open, _acquiring;

        /// <summary>
        /// Always 1 in this stub, unlike xiApi.NET, which reports the cameras actually connected.
        /// </summary>
        public int GetNumberDevices() => 1;

        public void OpenDevice(int index)
        {
            if (index != 0) throw new InvalidOperationException("No device at index " + index);
            _params.Clear();
            Range("width", SensorWidth, 16, SensorWidth);
            Range("height", SensorHeight, 16, SensorHeight);
            Range("offsetX", 0, 0, 0);
            Range("offsetY", 0, 0, 0);
            Range("exposure", 10000, 10, 10000000);
            Range("gain", 0, -1.5, 6);
            _open = true;
        }

        public void CloseDevice()
        {
            _open = false;
            _acquiring = false;
        }

        public string GetParamString(string prm)
        {
            CheckOpen();
            if (prm == "device_name:info") return "xiSim MQ013MG";
            throw new InvalidOperationException("Unknown parameter " + prm);
        }

        public int GetParamInt(string prm) => (int)Get(prm);

        public float GetParamFloat(string prm) => (float)Get(prm);

        public void SetParam(string prm, int value) => Set(prm, value);

        public void SetParam(string prm, float value) => Set(prm, value);

        public void StartAcquisition()
        {
            CheckOpen();
            _acquiring = true;
        }

        public void StopAcquisition() => _acquiring = false;

        /// <summary>Fills an 8bpp bitmap: a gradient scaled by exposure (ms) and gain (dB), plus noise.</summary>
        public void GetImage(Bitmap image, int timeoutMs)
        {
            // timeoutMs is ignored here and the stub never waits for a frame, whereas xiApi.NET
            // waits up to the timeout and fails if no image arrives.
            if (!_acquiring) throw new InvalidOperationException("Acquisition not started");
            var scale = Get("exposure") / 1000.0 * Math.Pow(10, Get("gain") / 20);
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                var row = new byte[data.Stride];
                for (var y = 0; y < image.Height; y++)
                {
                    for (var x = 0; x < image.Width; x++)
                    {
                        var v = scale * (x + y) * 255.0 / (image.Width + image.Height) + _noise.Next(4);
                        row[x] = (byte)Math.Min(255, v);
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        private void Range(string prm, double value, double min, double max)
        {
            _params[prm] = value;
            _params[prm + ":min"] = min;
            _params[prm + ":max"] = max;
        }

        private double Get(string prm)
        {
            CheckOpen();
            if (!_params.TryGetValue(prm, out var v)) throw new InvalidOperationException("Unknown parameter " + prm);
            return v;
        }

        private void Set(string prm, double value)
        {
            CheckOpen();
            if (_params.TryGetValue(prm + ":min", out var min) && (value < min || value > _params[prm + ":max"]))
                throw new InvalidOperationException($"{prm} out of range: {value}");
            _params[prm] = value;
            if (prm == "width") _params["offsetX:max"] = SensorWidth - value;
            if (prm == "height") _params["offsetY:max"] = SensorHeight - value;
        }

        private void CheckOpen()
        {
            if (!_open) throw new InvalidOperationException("Device not open");
        }
    }
}
