/*
 * Treats the score closest to zero as best. Best and worst are returned as magnitudes, and an
 * empty list gives 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.FrameTransforms.Focus
{
    class ZeroScoreBest : IBestScoreDefinition
    {
        public double SelectBestFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Min(x => Math.Abs(x));
        }

        public double CalculateDelta(double bestScore, double score)
        {
            // Keeps the score's sign on the gap between magnitudes: score -3 and best 1 give -2.
            return Math.Sign(score) * (Math.Abs(Math.Abs(score) - Math.Abs(bestScore)));
        }

        public double SelectWorstFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Max(x => Math.Abs(x));
        }
    }
}
