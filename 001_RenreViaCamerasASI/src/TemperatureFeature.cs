/*
 * Exposes the camera temperature as a read-only double feature: it scales the control's raw value
 * down by ten and caches it for ten seconds.
 */
using System;
using RenreVia.Base;
using RenreVia.Base.Features;
using RenreVia.Base.PropertyControls;
using AlvaRa.ASISDK.ObjectModel;

namespace RenreVia.Cameras.ASI
{
    internal class TemperatureFeature : FeatureBase, IDoubleFeature
    {
        private readonly CameraControl _control;
        private readonly CachedItem<double> _cache;
        public TemperatureFeature(CameraControl control) : base(ControlNames.Temperature)
        {
            _control = control;
            IsAvailable = _control != null;
            IsWritable = false;
            // A missing control reads as 0, and a raw 235 becomes 23.5.
            _cache = new CachedItem<double>(() => (_control?.Value ?? 0) / 10.0, TimeSpan.FromSeconds(10));
        }

        public double Minimum { get; } = -50;
        public double Maximum { get; } = 50;
        public double Value
        {
            get => _cache.GetValue();
            // Writes are silently ignored, matching IsWritable being false.
            set { }
        }
    }
}
