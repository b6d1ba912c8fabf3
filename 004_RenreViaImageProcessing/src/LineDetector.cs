/*
 * Finds straight lines in a bitmap with a Hough transform and can draw them back onto that same
 * bitmap. Execute converts the image to 8-bit grayscale if needed, rejects images with too many
 * bright pixels, then fills Lines sorted by intensity. DrawLine paints a LineInfo onto the
 * caller's bitmap, going through a temporary 24-bit copy when the source is 8bpp indexed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AForge.Imaging.Filters;
using AForge.Imaging;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using RenreVia.Base;

namespace RenreVia.ImageProcessing
{
    public class LineDetector : ILineDetector
    {
        readonly Bitmap _bm;
        public LineDetector(Bitmap bm)
        {
            PixelThreshold = 64;
            LinesPerDegree = 1;
            LineWidth = 5;
            _bm = bm;
        }

        public bool Execute()
        {
            Bitmap bm = _bm;

            // The grayscale copy is temporary and is disposed on both exit paths; the caller's
            // bitmap is never disposed here.
            if (_bm.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                Grayscale gs = new Grayscale(0.3, 0.6, 0.1);
                bm = gs.Apply(_bm);
            }
            Threshold th = new Threshold(PixelThreshold);
            using (var bmThresh = th.Apply(bm))
            {
                ImageStatistics stat = new ImageStatistics(bmThresh);
                // The thresholded image serves only this count. Above 150000 bright pixels the
                // method returns false, and Lines keeps its previous value, which is null before
                // any successful run.
                if (stat.PixelsCountWithoutBlack > 150000)
                {
                    // Too many pixels above the threshold
                    if (bm != _bm) bm.Dispose();
                    return false;
                }

            }
            var bmHough = new HoughLineTransformation
            {
                StepsPerDegree = LinesPerDegree,
                MinLineIntensity = 50,
                LocalPeakRadius = 1,
                PixelThreshold = PixelThreshold,
                LineWidth = LineWidth
            };
            bmHough.ProcessImage(bm);
            if (bm != _bm) bm.Dispose();
            // Lines weaker than 10% of the strongest line are dropped.
            Lines = bmHough.GetLinesByRelativeIntensity(0.1).Select(x => new LineInfo(x)).OrderByDescending(x => x.Intensity).ToList();
            return true;
        }

        public List<LineInfo> Lines { get; private set; }
        public int PixelThreshold { get; set; }

        public int LinesPerDegree { get; set; }

        public int LineWidth { get; set; }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        private static extern void RtlMoveMemory(IntPtr dest, IntPtr src, uint len);

        public void DrawLine(LineInfo line, Pen pen)
        {
            if (_bm.PixelFormat == PixelFormat.Format16bppGrayScale || 
                _bm.PixelFormat == PixelFormat.Format1bppIndexed || 
                _bm.PixelFormat == PixelFormat.Format4bppIndexed
                )
                return;

            var bitmap = _bm;
            if (_bm.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // Must upconvert to actually get a color to draw onto
                bitmap = MakeColor(_bm);
            }
            DrawLineOnto(line, pen, bitmap);

            if (_bm != bitmap)
            {
                // Only the 8bpp case reaches here, so the color copy with the drawn line is
                // written back into the grayscale source.
                UpdateSourceBitmapFrom(bitmap);
            }
                

        }

        private void UpdateSourceBitmapFrom(Bitmap target)
        {

            // Channel 1 is green, so the pen's green component becomes the gray level; a pure red
            // pen leaves 0 where it draws. Both locked images are 8bpp at the same width, so
            // copying the source's stride times height bytes covers the extract exactly.
            using (var extract = new ExtractChannel(1).Apply(target))
            {
                var lock1 = extract.LockBits(GetRect(extract),ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

                var lock2 = _bm.LockBits(GetRect(_bm),
                        ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                RtlMoveMemory(lock2.Scan0, lock1.Scan0, (uint)(lock2.Stride * lock2.Height));

                extract.UnlockBits(lock1);
                _bm.UnlockBits(lock2);

            }

            // Disposes the temporary color bitmap created by MakeColor.
            target.Dispose();
        }

        private static Rectangle GetRect(Bitmap bm)
        {
            return new Rectangle(Point.Empty, bm.Size);
        }

        private static Bitmap MakeColor(Bitmap bm)
        {
            var bitmap = BufferFrame.CreateBitmap(bm.Width, bm.Height, PixelFormat.Format24bppRgb);
            // Indices 0 to 2 fill red, green and blue with the same gray plane, giving a neutral
            // color image.
            for (short i = 0; i <= 2; i++)
            {
                var replace = new ReplaceChannel(i, bm);
                replace.ApplyInPlace(bitmap);
            }

            return bitmap;
        }
        private static void DrawLineOnto(LineInfo line, Pen pen, Bitmap bitmap)
        {
            using (var gr = Graphics.FromImage(bitmap))
            {
                line.DrawLine(gr, new Rectangle(0, 0, bitmap.Width, bitmap.Height), pen);
            }

        }
    }
}
