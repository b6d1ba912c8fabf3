/*
 * Plain holder for one plate solve's result as PolarAligner fills it: scale, star counts, solve
 * time, pointing, and rotation when known.
 */
namespace RenreVia.ImageProcessing
{
    public class TransformSummary
    {
        public double DegreesPerPixel { get; set; }
        public int StarCount { get; set; }
        public int UsedStars { get; set; }
        public double RA { get; set; }
        public double Dec { get; set; }
        public bool Solved { get; set; }
        public long TimeMs { get; set; }
        public double? Rotation { get; set; }
    }
}
