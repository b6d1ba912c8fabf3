/*
 * Abstracts which score in a list counts as best or worst, and how far a score lies from the best.
 */
namespace RenreVia.FrameTransforms.Focus
{
    public interface IBestScoreDefinition
    {
        double SelectBestFrom(System.Collections.Generic.List<double> scores);

        double CalculateDelta(double bestScore, double score);

        double SelectWorstFrom(System.Collections.Generic.List<double> scores);
    }
}
