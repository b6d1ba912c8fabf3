/*
 * Renders star lists as grey 24bpp bitmaps for the tests. Sky scales each catalogue position into
 * pixels, rotates it about the pole pixel and derives a peak from brightness, then hands the list
 * to Draw. Draw sums the Gaussian stars into a double grid and copies it row by row into a locked
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using RenreVia.ImageProcessing;

namespace RenreVia.Tests.ImageProcessing
{
    /// <summary>
    /// Draws synthetic star fields: Gaussian stars of given peak on a dark 24bpp background.
    /// </summary>
    internal static class StarField
    {
        /// <summary>
        /// Draws the shipped polar catalogue as a camera would see it: map units (200 per degree
        /// around the pole) divided by mapUnitsPerPixel, turned, with the pole at the given pixel.
        /// </summary>
        public static Bitmap Sky(bool southern, int width, int height, double mapUnitsPerPixel, double turnDegrees, PointF pole)
        {
            var a = turnDegrees * Math.PI / 180;
            var stars = PlateSolverBase.LoadStars(southern).Select(s =>
            {
                double mx = s.Position.X / mapUnitsPerPixel, my = s.Position.Y / mapUnitsPerPixel;
                // The peak falls by 25 for each step of the magnitude-like term 10 −
                // 2.5·log10(Brightness): Brightness 100 gives 3 − 2 = 1 step, so 230 − 25 = 205.
                return (X: pole.X + Math.Cos(a) * mx - Math.Sin(a) * my, Y: pole.Y + Math.Sin(a) * mx + Math.Cos(a) * my,
                    Peak: 230 - 25 * (10 - 2.5 * Math.Log10(s.Brightness) - 2));
            });
            return Draw(width, height, stars);
        }

        public static Bitmap Draw(int width, int height, IEnumerable<(double X, double Y, double Peak)> stars, double sigma = 1.5)
        {
            var values = new double[width, height];
            foreach (var s in stars)
            {
                // Each star adds only within a 17×17 window about its truncated centre, clipped to
                // the image. Overlapping stars add together.
                for (int y = Math.Max(0, (int)s.Y - 8); y < Math.Min(height, (int)s.Y + 9); y++)
                    for (int x = Math.Max(0, (int)s.X - 8); x < Math.Min(width, (int)s.X + 9); x++)
                    {
                        var d2 = (x - s.X) * (x - s.X) + (y - s.Y) * (y - s.Y);
                        values[x, y] += s.Peak * Math.Exp(-d2 / (2 * sigma * sigma));
                    }
            }

            var bm = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[data.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // The background is 10, and sums are capped at 255 before they become a byte.
                    var v = (byte)Math.Min(255, 10 + values[x, y]);
                    // All three channels get the same value, so the image is grey.
                    row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = v;
                }
                // The whole stride is copied. Padding bytes past 3·width stay zero.
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bm.UnlockBits(data);
            return bm;
        }
    }
}
