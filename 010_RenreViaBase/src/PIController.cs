/*
 * Proportional-integral controller. Each GetControlValue call reads the sensor once and computes
 * ControlTarget plus P_Parameter times (SensorTarget minus reading) plus I_Parameter times the
 * stored integral. A result outside [min, max] is clamped and the integral is left unchanged. Only
 * an in-range result advances the integral, so it stops growing while the output is saturated. The
 * integral adds trapezoid areas built from the previous and new readings over the time since the
 * last reading.
 */
using System;
using System.Drawing.Drawing2D;

namespace RenreVia.Base
{
    internal class PIController
    {
        private readonly double _minValue;
        private readonly double _maxValue;
        private readonly ISensor _sensor;
        private double _integral;
        private double _controlValue;
        private DateTime _lastReadingTime = DateTime.MinValue;

        public PIController(ISensor sensor, double minValue, double maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _sensor = sensor;
        }

        public double SensorTarget { get; set; }
        public double ControlTarget { get; set; }
        public double P_Parameter { get; set; }
        public double I_Parameter { get; set; }
        public double SensorValue { get; private set; }

        public double GetControlValue()
        {
            Update();
            return _controlValue;
        }

        private void Update()
        {
            var sensorValue = _sensor.Read();
            var controlValue = ControlTarget + (SensorTarget - sensorValue) * P_Parameter + _integral * I_Parameter;
            // Example: with range 0 to 100, a computed 130 is returned as 100 and this reading
            // adds nothing to the integral.
            if (IsControlOutOfRange(controlValue))
            {
                _controlValue = RestrictToRange(controlValue);
            }
            else
            {
                _controlValue = controlValue;
                UpdateIntegral(sensorValue);
            }
            SensorValue = sensorValue;
            _lastReadingTime = DateTime.UtcNow;
        }

        private void UpdateIntegral(double newReading)
        {
            var timespan = DateTime.UtcNow - _lastReadingTime;
            // Gaps longer than 5 s add nothing. This also covers the first update, when
            // _lastReadingTime is still DateTime.MinValue.
            if (timespan.TotalSeconds > 5) return;
            // Example: previous reading 10, new 12, SensorTarget 10, 0.5 s elapsed gives 0.5 * (11
            // - 10) = 0.5 added.
            var partialIntegral = timespan.TotalSeconds * ((newReading + SensorValue) / 2 - SensorTarget);
            _integral += partialIntegral;
        }

        private double RestrictToRange(double controlValue)
        {
            return Math.Max(_minValue, Math.Min(controlValue, _maxValue));
        }

        private bool IsControlOutOfRange(double controlValue)
        {
            return controlValue > _maxValue || controlValue < _minValue;
        }
    }
}
