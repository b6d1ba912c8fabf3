/*
 * Thins a sequence of lines by dropping each line whose angle falls in the band around a line
 * already kept, with bands taken modulo 180 degrees. Execute keeps lines greedily in input order,
 * so earlier lines win. The exclusion list lives on the instance, so a second call or enumeration
 * still sees earlier ranges.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing
{
    public class SeparatedAnglesFilter
    {
        private readonly IEnumerable<LineInfo> _lines;
        private readonly List<ExcludedRange> _excludedRanges = new List<ExcludedRange>();

        private class ExcludedRange
        {
            private readonly double _min;
            private readonly double _max;

            /// <summary>
            /// Example: centre 175 and half-width 10 give max 5 and min 165, so IsInRange takes the
            /// wrap-around branch and matches angles up to 5 or from 165.
            /// </summary>
            public ExcludedRange(double centre, double halfWidth)
            {
                centre = centre % 180;
                _max = centre + halfWidth;
                _min = centre - halfWidth;
                if (_max > 180)
                    _max -= 180;
                if (_min < 0)
                    _min += 180;
            }

            public bool IsInRange(double angle)
            {
                if (_min < _max)
                    return (angle >= _min) && (angle <= _max);
                return (angle <= _max) || (angle >= _min);
            }
        }

        public SeparatedAnglesFilter(IEnumerable<LineInfo> lines)
        {
            _lines = lines;
        }

        public IEnumerable<LineInfo> Execute(double exclusionHalfWidth)
        {
            foreach (var line in _lines)
            {
                // Skip if we already have one of these
                if (_excludedRanges.Any(x => x.IsInRange(line.Angle)))
                    continue;
                
                // Add the exclusion
                _excludedRanges.Add(new ExcludedRange(line.Angle, exclusionHalfWidth));
                yield return line;
            }
        }
    }
}
