/*
 * Holds catalogue quads sorted by their DX key so a field quad can be matched without a full scan.
 * Lookup binary-searches for the first entry whose DX is at least the wanted DX minus the
 * tolerance. It then scans forward until DX passes the wanted DX plus the tolerance, and returns
 * the first quad whose four keys all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class QuadIndex
    {
        /// <summary>
        /// Each quad sits next to its DX value, and the list is in ascending DX order, which
        /// BinarySearch relies on.
        /// </summary>
        private List<Tuple<float, Quad>> _index = new List<Tuple<float, Quad>>();

        public QuadIndex(IEnumerable<Quad> quads)
        {
            foreach (var quad in quads.OrderBy(x => x.Keys.DX))
            {
                _index.Add(Tuple.Create(quad.Keys.DX, quad));
            }
        }

        public int QuadCount { get { return _index.Count; } }

        public Quad Lookup(QuadKeys keys, float tolerance)
        {
            // Example: DX 0.50 with tolerance 0.01 scans only entries whose DX lies from 0.49 to
            // 0.51.
            var i = FindFirstIndexGreaterThanOrEqualTo(keys.DX - tolerance);
            var maxValue = keys.DX + tolerance;
            for (; i < _index.Count; i++)
            {
                var q = _index[i];
                if (q.Item1 > maxValue)
                {
                    break;
                }
                var keyValue = q.Item2;
                if (keys.Matches(keyValue.Keys, tolerance))
                {
                    return keyValue;
                }
            }
            // No quad in the window matched all four keys.
            return null;
        }

        private int BinarySearch(float value)
        {
            Comparer<float> comparer = Comparer<float>.Default;
            int min = 0;
            int max = _index.Count - 1;

            // An index built from no quads makes Lookup throw here rather than return null.
            if (max < 0)
            {
                throw new InvalidOperationException("The quad index was empty");
            }

            while (min < max)
            {
                int mid = (max + min) / 2;
                if (comparer.Compare(_index[mid].Item1, value) < 0)
                {
                    min = mid + 1;
                }
                else
                {
                    max = mid - 1;
                }                
            }

            // Need to make sure start and end are sane!
            if (min < 0)
            { 
                min = 0;
            }

            if (min >= _index.Count)
            {
                min = _index.Count - 1;
            }

            // After clamping, the search steps one past an entry still below the value. It can
            // therefore return Count when every key is smaller, and Lookup's loop then runs zero
            // times.
            if (comparer.Compare(_index[min].Item1, value) < 0)
            {
                min++;
            }
            return min;                        
        }

        private int FindFirstIndexGreaterThanOrEqualTo(float f)
        {                        
            return BinarySearch(f);
        }
    }
}
