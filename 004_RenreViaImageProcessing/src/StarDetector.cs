/*
 * Finds bright blobs in a bitmap with AForge and wraps each blob as a StarInfo. Execute works on
 * the bitmap given to the first constructor: it blackens dim pixels in place and orders the blobs
 * by area. Detect is used with the size-and-count constructor: it thresholds a grayscale copy at
 * an estimated black level and returns at most MaxCount stars, brightest first.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AForge.Imaging;
using AForge.Imaging.Filters;


namespace RenreVia.ImageProcessing
{
    public class StarDetector : StarDetectorBase
    {
        private readonly Bitmap _bm;


        public StarDetector(Bitmap bm)
        {
            _bm = bm;
        }

        public StarDetector(int minSize, int maxSize, int maxCount)
        {
            MinSize = minSize;
            MaxSize = maxSize;
            MaxCount = maxCount;
        }

        public IEnumerable<StarInfo> Execute()
        {
            // A pixel with any channel below 64 falls outside the range and is filled black, so
            // only bright pixels stay as blobs; this alters the caller's bitmap.
            var filter = new ColorFiltering(new AForge.IntRange(64,255), new AForge.IntRange(64, 255), new AForge.IntRange(64,255));
            filter.FillOutsideRange = true;
            filter.FillColor = new RGB(Color.Black);
            filter.ApplyInPlace(_bm);
            var counter = new BlobCounter(_bm);
            var blobs = counter.GetObjectsInformation();
            return blobs.Where(x => x.Area >= 4).OrderByDescending(x => x.Area).Select(blob => new StarInfo(blob));
        }

        public override IStarDetector Clone()
        {
            // Only the sizes, the count and Threshold are carried over; Gamma, DigitalGain and
            // BlurSigma go back to the base constructor's values.
            return new StarDetector(MinSize, MaxSize, MaxCount) {Threshold = Threshold};
        }

        public override IEnumerable<StarInfo> Detect(Bitmap image)
        {
            using (var grayImage = ConvertToGrayscale(image))
            {
                // Clamped to 255 because the value becomes a color component below. For example, a
                // median of 20 and a standard deviation of 10 give 20 + 3*10 = 50.
                var blackLevel = System.Math.Min(255, EstimateBlackLevel(grayImage));


                var blobCounter = new BlobCounter();
                blobCounter.FilterBlobs = true;
                blobCounter.MinHeight = MinSize;
                blobCounter.MinWidth = MinSize;
                blobCounter.MaxHeight = MaxSize;
                blobCounter.MaxWidth = MaxSize;
                blobCounter.BackgroundThreshold = Color.FromArgb(Threshold,Threshold,Threshold);
                blobCounter.BackgroundThreshold = Color.FromArgb(blackLevel,blackLevel,blackLevel);
                blobCounter.ProcessImage(grayImage);
                var blobs = blobCounter.GetObjectsInformation();
                return blobs.Where(x => x.Area >= 4).Select(blob => new StarInfo(blob)).OrderByDescending(x => x.Brightness).Take(MaxCount).ToList();
            }
        }

        private static int EstimateBlackLevel(Bitmap image)
        {
            var stats = new ImageStatistics(image);
            var red = stats.Red;
            return (int)(red.Median + (red.StdDev * 3));
        }

       

        private static Bitmap ConvertToGrayscale(Bitmap image)
        {
            if (image.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // A copy is needed because Detect disposes whatever this returns, and that must
                // not be the caller's image.
                return new Bitmap(image);
            }


            var filter = new Grayscale(0.33, 0.33, 0.34);
            using (var rgb = filter.Apply(image))
                return rgb.ToFormat(System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        }
    }
}
