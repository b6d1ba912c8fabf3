/*
 * Turns stars grouped in grid cells into four-star quads for an index. BuildFrom walks every cell
 * lazily. For up to three stars in each cell, it pairs the star with triples of its nearest
 * cell-mates and keeps at most three new, non-degenerate quads. Two sets persist across calls on
 * one instance: the distinct stars seen, and hashes of sorted four-index combinations. A
 * combination already tried from any earlier cell or grid is therefore skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    public class QuadBuilder
    {
        private HashSet<StarInfo> _stars = new HashSet<StarInfo>();
        private HashSet<int> _hashSet = new HashSet<int>();

        public int StarCount { get { return _stars.Count; } }

        public IEnumerable<Quad> BuildFrom(StarGrid grid)
        {
            for (int i = 0; i < grid.Width; i++)
            {
                for (int j = 0; j < grid.Height; j++)
                {
                    foreach (var quad in FindQuadsInGridCell(grid, i, j))
                    {
                        yield return quad;
                    }
                }
            }
        }

        /// <summary>
        /// Index triples keyed by neighbour count; they are computed once and reused by every later
        /// call with the same count.
        /// </summary>
        readonly Dictionary<int, List<Tuple<int, int, int>>> _orderedTupleCache = new Dictionary<int, List<Tuple<int, int, int>>>();

        private IEnumerable<Quad> FindQuadsInGridCell(StarGrid grid, int i, int j)
        {
            var stars = grid.GetStarsInCell(i, j).ToList();
            // An empty cell yields nothing and adds no stars to the count.
            if (!stars.Any())
            {
                yield break;
            }
            foreach (var star in stars)
            {
                _stars.Add(star);
            }
            // Take(3) also counts tuples whose quad is null, so each star contributes at most
            // three quads and a cell at most nine.
            foreach (var star in stars.Take(3))
            {
                foreach (var quad in TryMakeQuadFrom(star, stars).Take(3))
                {
                    if (quad.Item1 == null)
                    {
                        continue;
                    }
                    var q = quad.Item1;
                    if (q.Degenerate)
                    {
                        continue;
                    }
                    yield return q;
                }
            }
        }

        private IEnumerable<Tuple<Quad, int>> TryMakeQuadFrom(StarInfo star, List<StarInfo> allStars)
        {
            // Neighbours are sorted nearest first, so low index triples pick the closest stars.
            var kept = allStars.Where(x => x != star).OrderBy(x => (star.Position - x.Position).Length).ToList();

            var orederedTuples = GetOrderedTuples(kept.Count);
            foreach (var otpl in orederedTuples)
            {
                var p2 = kept[otpl.Item1];
                var p3 = kept[otpl.Item2];
                var p4 = kept[otpl.Item3];
                var indexes = new[] { star.Index, p2.Index, p3.Index, p4.Index };
                // Sorting makes the key the same whichever star started the quad: stars 7,2,9,4
                // and 4,9,2,7 both become 2,4,7,9.
                Array.Sort(indexes);
                int cacheLookup = Tuple.Create(indexes[0], indexes[1], indexes[2], indexes[3]).GetHashCode();
                if (_hashSet.Contains(cacheLookup))
                {
                    continue;
                }
                // The combination is marked before TryMakeQuad runs, so a degenerate one is never
                // retried either.
                _hashSet.Add(cacheLookup);
                var quad = TryMakeQuad(star.Position, p2.Position, p3.Position, p4.Position);
                yield return Tuple.Create(quad, cacheLookup);
            }
        }

        private List<Tuple<int, int, int>> GetOrderedTuples(int count)
        {
            if (_orderedTupleCache.ContainsKey(count))
            {
                return _orderedTupleCache[count];
            }
            var tmp = new List<Tuple<int, int, int>>();
            // Builds every strictly increasing triple among count neighbours; fewer than three
            // neighbours gives an empty list. Ordering by index sum tries near combinations first:
            // for count 4 the sums are (0,1,2)=3, (0,1,3)=4, (0,2,3)=5 and (1,2,3)=6.
            for (int p2i = 0; p2i < count - 2; p2i++)
            {
                for (int p3i = p2i + 1; p3i < count - 1; p3i++)
                {
                    for (int p4i = p3i + 1; p4i < count; p4i++)
                    {
                        tmp.Add(Tuple.Create(p2i, p3i, p4i));
                    }
                }
            }
            var ret = tmp.OrderBy(x => x.Item2 + x.Item1 + x.Item3).ToList();
            _orderedTupleCache[count] = ret;
            return ret;
        }

        /// <summary>
        /// Returns null for a degenerate quad, and FindQuadsInGridCell skips nulls.
        /// </summary>
        private static Quad TryMakeQuad(Vector2 pos1, Vector2 pos2, Vector2 pos3, Vector2 pos4)
        {
            var quad = new Quad(pos1, pos2, pos3, pos4);
            if (quad.Degenerate)
            {
                return null;
            }
            var s = quad.MaxDist;
            return quad;
        }
    }
}
