/*
 * Wraps one floating-point camera feature and, unlike the integer wrapper, caches its state. The
 * value is read at construction and again on Refresh, while the minimum and maximum are read once
 * and never updated. Writes go to the device first and update the cache only on success, so Value
 * reflects the last read or successful write rather than a live device reading.
 */
using System;
using PylonC.NET;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.Basler.FeatureControl
{
    internal class FloatFeature : ValueFeature<double>, IDoubleFeature
    {
        private double _value;

        public FloatFeature(PropertyName name, PYLON_DEVICE_HANDLE hDev, FloatFeatureIds featureId) : base(name, hDev,
            featureId.ToString())
        {
            // Any read failure here propagates out of the constructor, so the factory treats it
            // like a missing feature.
            Refresh();

            Minimum = GetMinimum();
            Maximum = GetMaximum();
        }


        public override double Minimum { get; }


        private double GetMinimum()
        {
            try
            {
                return Pylon.DeviceGetFloatFeatureMin(_hDev, Id);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error getting float feature minimum : " + Id, ex);
            }
        }

        public override double Maximum { get; }


        private double GetMaximum()
        {
            try
            {
                return Pylon.DeviceGetFloatFeatureMax(_hDev, Id);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error getting float feature maximum : " + Id, ex);
            }
        }

        public override double Value
        {
            get => _value;
            set
            {
                try
                {
                    Pylon.DeviceSetFloatFeature(_hDev, Id, value);
                    // Stored only after the device accepts the write; a rejected value leaves the
                    // cached one unchanged.
                    _value = value;
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Error setting float feature : " + Id + " to " + value, "value", ex);
                }
            }
        }

        public override void Refresh()
        {
            try
            {
                _value = Pylon.DeviceGetFloatFeature(_hDev, Id);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error getting float feature : " + Id, ex);
            }
        }
    }
}
