/*
 * Offers camera binning as a list of choices built from the camera's resolution table. Resolution
 * index 0 is full resolution, and each further resolution is added only if it shrinks both axes by
 * the same whole factor. Setting Value looks up the matching entry, writes its resolution index to
 * the camera's ESize, updates Bin and raises BinningChanged. ApplyValue sends the cached choice
 * again without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PInvoke.Pelrolia;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Pelrolia
{
    internal class AltiarBinFeature : IEnumFeature, IBinInformation
    {
        private readonly PelroliaCam _cam;
        private string _value;

        public event EventHandler<EventArgs> BinningChanged;

        /// <summary>
        /// Each entry is (bin factor, resolution index, display text such as "2x2"). The first
        /// entry is always 1x1 at index 0, so the list is never empty.
        /// </summary>
        private readonly List<Tuple<int, uint, string>> _availableValues = new List<Tuple<int, uint, string>>();
        public bool IsImplemented { get; } = true;

        public bool IsAvailable { get; } = true;

        public bool IsReadable { get; } = true;
   
        public AltiarBinFeature(PelroliaCam cam)
        {
            _cam = cam;
            Size fullRes = cam.GetResolution(0);
            _availableValues.Add(Tuple.Create(1, (uint)0, "1x1"));
            for (uint i = 1; i < cam.ResolutionNumber; i++)
            {
                Size res = cam.GetResolution(i);
                double xBin = fullRes.Width * 1.0 / res.Width;
                double yBin = fullRes.Height * 1.0 / res.Height;
                double xError = Math.Abs(xBin - Math.Round(xBin));
                // A resolution is accepted when both ratios lie within 0.05 of a whole number and
                // round to the same one. For example, 4144x2822 over 2072x1411 gives 2.0 and 2.0,
                // so it is added as "2x2" at that index.
                if (Math.Abs(yBin - Math.Round(yBin)) < 0.05
                     && xError < 0.05
                    && Math.Abs(Math.Round(xBin) - Math.Round(yBin)) < 0.01)
                {
                    int nBin = (int)Math.Round(xBin);
                    _availableValues.Add(
                      Tuple.Create(nBin, i, $"{nBin}x{nBin}"));
                }
            }
            _value = _availableValues.First().Item3;
        }

        public PropertyName Name => ControlNames.Binning;
        public string Id { get; }

        public bool IsWritable => _availableValues.Count > 1;

        public string Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }
                ApplyValue(value);
                OnBinningChanged();
            }
        }

        private void ApplyValue(string value)
        {
            // First throws if the text is not one of the listed values, so Value only accepts
            // strings from GetAvailableValues.
            var idx = _availableValues.First(x => x.Item3 == value);
            _cam.ESize = idx.Item2;
            _value = value;
            Bin = int.Parse(Value.Split('x')[0]);
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _availableValues.Select(x => x.Item3);
        }

        public void Refresh()
        {
            //Nothing to do
        }

        public bool CanAsymmetricBin { get; }
        public int BinX => Bin;
        public int BinY => Bin;
        public int Bin { get; set; } = 1;

        public void ApplyValue()
        {
            ApplyValue(_value);
        }

        protected virtual void OnBinningChanged()
        {
            BinningChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
