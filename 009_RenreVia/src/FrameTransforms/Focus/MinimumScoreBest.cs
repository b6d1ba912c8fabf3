/*
 * Treats the lowest score as best, as used for star FWHM. An empty list gives 0 for both best and
 * worst.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.FrameTransforms.Focus
{
    class MinimumScoreBest : IBestScoreDefinition
    {
        public double SelectBestFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Min();
        }
        /// <summary>
        /// Scores above the best give a positive delta; for example, best 2 and score 3.5 give 1.5.
        /// </summary>
        public double CalculateDelta(double bestScore, double score)
        {
            return score - bestScore;
        }
        public double SelectWorstFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Max();
        }
    }
}
