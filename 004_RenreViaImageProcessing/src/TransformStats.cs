/*
 * Averages a set of 3x3 transforms after discarding outliers, first by scale and then by rotation,
 * and records how many survived in TransformsUsed. The input is copied to a list once so it can be
 * filtered repeatedly. GetMeanTransform returns null when either filter leaves nothing.
 */
using System.Collections.Generic;
using System.Linq;
using AForge.Math;
using RenreVia.Base.Utilities;


namespace RenreVia.ImageProcessing
{
    public class TransformStats : LoggingBase
    {
        private readonly List<Matrix3x3> _transforms;

        public TransformStats(IEnumerable<Matrix3x3> transforms) : base("transform")
        {
            _transforms = transforms.ToList();
        }

        public Matrix3x3? GetMeanTransform(bool lockToScaleOne = true)
        {

            // With the lock on, only transforms whose X scale lies strictly between 0.99 and 1.01
            // are kept; 1.005 stays and 1.02 goes.
            var filtered = lockToScaleOne ? _transforms.Where(x => x.GetXScale() > 0.99 && x.GetXScale() < 1.01).ToList() : _transforms;
            if (!lockToScaleOne && filtered.Any())
            {
                var scaleStats = filtered.Select(x => x.Determinant).Quartiles();
                Log(LogLevel.INFO, $"scaleStats : {scaleStats.Q0}, {scaleStats.Q1}, {scaleStats.Q2} , {scaleStats.Q3}, {scaleStats.Q4}");
                // Without the lock, scale is judged by the determinant, and only values within 1%
                // of its median survive; with a median of 1.0, a determinant of 0.995 stays.
                filtered =
                    filtered.Where(x => System.Math.Abs((x.Determinant - scaleStats.Q2) / scaleStats.Q2) < 0.01).ToList();
            }
            if (!filtered.Any())
            {
                Log(LogLevel.WARN, "No potential transforms remaining after filtering for scale");
                return null;
            }
            var angleStats = filtered.Select(x => x.GetRotation()).Quartiles();

            Log(LogLevel.INFO,$"Angle statistics : {angleStats.Q0}, {angleStats.Q1}, {angleStats.Q2} , {angleStats.Q3}, {angleStats.Q4}");
            var onlyMedianAngles = filtered.Where(x => angleStats.IsInRange(x.GetRotation(),2)).OrderBy(x => x.GetRotation()).ToList();
            Log(LogLevel.INFO,$"After median angle filter keeping {onlyMedianAngles.Count} items");
            if (!onlyMedianAngles.Any())
            {
                Log(LogLevel.WARN,"No potential transforms remaining after filtering for median angle");
                return null;
            }
            Log(LogLevel.INFO, $"Angle range is now {onlyMedianAngles.First().GetRotationDegrees()} to {onlyMedianAngles.Last().GetRotationDegrees()}");
            var sum = new Matrix3x3();
            TransformsUsed = onlyMedianAngles.Count;
            var summed = onlyMedianAngles.Aggregate(sum, (current, trans) => current + trans);
            // The element-wise sum, started from a zero matrix, is scaled by one over the count,
            // so two transforms are halved. TransformsUsed is left untouched when null is
            // returned.
            return summed*(1f/onlyMedianAngles.Count());
        }

        public int TransformsUsed { get; set; }

        
    }
}
