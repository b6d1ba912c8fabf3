/*
 * Treats the highest score as best. An empty list gives 0 for both best and worst.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.FrameTransforms.Focus
{
    class MaximumScoreBest : IBestScoreDefinition
    {
        public double SelectBestFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Max();
        }
        /// <summary>
        /// Scores below the best give a negative delta; for example, best 8 and score 5 give -3.
        /// </summary>
        public double CalculateDelta(double bestScore, double score)
        {
            return score - bestScore;
        }
        public double SelectWorstFrom(List<double> scores)
        {
            return scores.DefaultIfEmpty().Min();
        }
    }
}
