/*
 * Holds the tuning settings shared by star detectors and offers static helpers that outline stars
 * on an image. Gamma and DigitalGain start at 1 and Threshold at 50. MarkupStars draws each star's
 * bounding box. For an 8bpp indexed image it draws on a 24bpp copy, converts that copy back to
 * gray and copies the raw pixel bytes over the original. Any failure is logged with the bitmap's
 * size and format and a memory dump, then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging;
using AForge.Imaging.Filters;
using RenreVia.Base;
using RenreVia.Base.Memory;
using RenreVia.Base.Utilities;


namespace RenreVia.ImageProcessing
{
    public abstract class StarDetectorBase : IStarDetector
    {
        public float Gamma { get; set; }

        public int Threshold { get; set; }

        public float DigitalGain { get; set; }

        public int MinSize { get; set; }
        public int MaxSize { get; set; }

        public int MaxCount { get; set; }
        public float BlurSigma { get; set; }

        public abstract IStarDetector Clone();

        public abstract IEnumerable<StarInfo> Detect(Bitmap image);

        protected StarDetectorBase()
        {
            Gamma = 1;
            Threshold = 50;
            DigitalGain = 1;
        }

        public static void MarkupStars(Bitmap image, IEnumerable<StarInfo> stars, Color color)
        {
            try
            {
                // GDI+ cannot create a Graphics object for an indexed pixel format, so drawing
                // needs an RGB copy first.
                if (image.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    using (var rgbBm = image.ToFormat(PixelFormat.Format24bppRgb))
                    {
                        MarkupDrawableBitmap(stars, color, rgbBm);
                        // The drawn color is reduced to a gray level by these weights; pure red
                        // 255,0,0 becomes about 84.
                        using (var grayCopy = new Grayscale(0.33, 0.33, 0.34).Apply(rgbBm))
                        {
                            var srcImageData = grayCopy.LockBits(new Rectangle(0, 0, grayCopy.Width, grayCopy.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                            var dstImageData = image.LockBits(new Rectangle(0, 0, grayCopy.Width, grayCopy.Height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                            // Both buffers are 8bpp at the same width, so they share a stride, and
                            // Height * Stride covers every row; a 100x50 image gives 5000 bytes.
                            NativeMethods.RtlMoveMemory(dstImageData.Scan0, srcImageData.Scan0, (uint)(dstImageData.Height * dstImageData.Stride));
                            grayCopy.UnlockBits(srcImageData);
                            image.UnlockBits(dstImageData);
                        }
                    }
                }
                else
                {

                    MarkupDrawableBitmap(stars, color, image);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceException("Marking up stars", e);
                Tracer.Trace(LogLevel.ERROR, String.Format("Bitmap was {0}x{1}x{2}", image.Width, image.Height, image.PixelFormat));
                MemoryDiagnostics.Dump("Failure to markup stars");
                // Rethrows the original exception after logging, so callers still see the failure
                // with its stack.
                throw;
            }
        }

        private static void MarkupDrawableBitmap(IEnumerable<StarInfo> stars, Color color, Bitmap bitmap)
        {
            using (var grapher = Graphics.FromImage(bitmap))
            {
                MarkupGraphics(grapher, stars, color);
            }
        }

        public static void MarkupGraphics(Graphics g, IEnumerable<StarInfo> stars, Color color)
        {
            using (var pen = new Pen(color))
            {
                foreach (var s in stars)
                    g.DrawRectangle(pen, s.BoundingBox);
            }

        }
    }
}
