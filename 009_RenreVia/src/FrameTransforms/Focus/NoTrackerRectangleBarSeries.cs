/*
 * A rectangle bar series that reports no hit point, so OxyPlot shows no tracker.
 */
using OxyPlot;
using OxyPlot.Series;

namespace RenreVia.FrameTransforms.Focus
{
    class NoTrackerRectangleBarSeries : RectangleBarSeries
    {
        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            return null;
        }
    }
}
