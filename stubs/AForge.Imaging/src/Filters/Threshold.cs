// Stands in for AForge.Imaging.Filters.Threshold (AForge.Imaging.dll): binarises an 8bpp grey
// image, pixels at or above the threshold become 255, the rest 0.
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class Threshold
    {
        public Threshold() : this(128) { }

        public Threshold(int threshold)
        {
            ThresholdValue = threshold;
        }

        public int ThresholdValue { get; set; }

        public Bitmap Apply(Bitmap image)
        {
            var pb = Process(image);
            return pb.ToBitmap();
        }

        public void ApplyInPlace(Bitmap image)
        {
            Process(image).WriteTo(image);
        }

        private PixelBuffer Process(Bitmap image)
        {
            // AForge's Threshold also accepts 16bpp grey images, but this stub rejects them with
            // UnsupportedImageFormatException.
            var pb = PixelBuffer.FromBitmap(image);
            if (pb.Channels != 1)
                throw new UnsupportedImageFormatException("Threshold needs an 8bpp grey image.");
            var d = pb.Data;
            for (int i = 0; i < d.Length; i++)
                d[i] = d[i] >= ThresholdValue ? (byte)255 : (byte)0;
            return pb;
        }
    }
}
