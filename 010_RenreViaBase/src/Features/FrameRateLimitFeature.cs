/*
 * Offers fixed frame rate caps as display strings and turns the chosen one into a minimum interval
 * between frames. Limits are stored as rates in frames per second, from unlimited down to one
 * every thirty minutes. Every string shown or accepted comes from Format, so setting Value matches
 * on formatted text. FrameInterval converts the stored rate back into seconds, with 0 meaning no
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Base.Features
{
    public class FrameRateLimitFeature : FeatureBase, IEnumFeature
    {
        readonly List<double> _limits = new List<double>();
        /// <summary>
        /// Starts unlimited, matching the first entry of the list.
        /// </summary>
        double _value = Double.PositiveInfinity;

        public FrameRateLimitFeature() : base(ControlNames.FrameRateLimit)
        {
            _limits.Add(double.PositiveInfinity); // max
            _limits.Add(480);
            _limits.Add(240);
            _limits.Add(120);
            _limits.Add(60);
            _limits.Add(30);
            _limits.Add(15);
            _limits.Add(8);
            _limits.Add(4);
            _limits.Add(2);
            _limits.Add(1); // 1 per second
            _limits.Add(1 / 2d); // 1 every 2 seconds
            _limits.Add(1 / 4d); // 1 every 4 seconds
            _limits.Add(1 / 8d); // 1 every 8 seconds
            _limits.Add(1 / 15d); // 1 every 15 seconds
            _limits.Add(1 / 30d); // 1 every 30 seconds
            _limits.Add(1 / 60d); // 1 every minute
            _limits.Add(1 / 120d); // 1 every 2 minutes
            _limits.Add(1 / 180d); // 1 every 3 minutes
            _limits.Add(1 / 240d); // 1 every 4 minutes
            _limits.Add(1 / 300d); // 1 every 5 minutes
            _limits.Add(1 / 600d); // 1 every 10 minutes
            _limits.Add(1 / 900d); // 1 every 15 minutes
            _limits.Add(1 / 1200d); // 1 every 20 minutes
            _limits.Add(1 / 1800d); // 1 every 30 minutes
        }

        public string Value
        {
            get => Format(_value);
            // A string that Format did not produce makes First throw.
            set => _value = _limits.First(x => Format(x) == value);
        }

        public IEnumerable<string> GetAvailableValues()
        {
            return _limits.Select(Format);
        }

        static string Format(double limit)
        {
            if (double.IsPositiveInfinity(limit))
                return "Maximum";
            // Rates of one or more read as fps; e.g. 480 gives "480 fps".
            if (limit >= 1d)
                return $"{limit} fps";
            var interval = 1d / limit;
            // The tolerance catches 1/60d, whose reciprocal may not come back as exactly 60.
            if (Math.Abs(interval - 60) < 0.01) return "1 every minute";
            // Intervals longer than a minute read in minutes; e.g. a rate of 1/300 gives an
            // interval near 300 and reads as about 5 minutes.
            if (interval > 60)
                return $"1 every {interval/60d} minutes";
            // e.g. a rate of 1/2d gives an interval of exactly 2 and "1 every 2 seconds".
            return $"1 every {interval} seconds";
        }

        public double FrameInterval
        {
            get
            {
                // Zero means no wait between frames; e.g. a rate of 4 gives 0.25 seconds.
                if (double.IsPositiveInfinity(_value))
                    return 0;
                else
                    return 1 / _value;
                
            }
            
        }
    }
}
