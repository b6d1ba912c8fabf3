using System.Collections.Generic;
using System.Linq;

namespace RenreVia.ImageProcessing.QuadAlignment
{
    /// <summary>
    /// Every quad that can be made from a (small) list of stars: n stars give n!/(4!(n-4)!) quads
    /// (20 give 4845), less the degenerate ones. Lazy.
    /// </summary>
    public class ExhaustiveQuadBuilder
    {
        private readonly List<StarInfo> _stars;

        public ExhaustiveQuadBuilder(IEnumerable<StarInfo> stars)
        {
            _stars = stars.ToList();
        }

        public IEnumerable<Quad> Execute()
        {
            int n = _stars.Count;
            for (int a = 0; a < n - 3; a++)
                for (int b = a + 1; b < n - 2; b++)
                    for (int c = b + 1; c < n - 1; c++)
                        for (int d = c + 1; d < n; d++)
                        {
                            var q = new Quad(_stars[a].Position, _stars[b].Position, _stars[c].Position, _stars[d].Position);
                            if (!q.Degenerate)
                                yield return q;
                        }
        }
    }
}
