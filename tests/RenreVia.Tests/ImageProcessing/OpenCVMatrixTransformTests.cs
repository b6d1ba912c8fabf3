/*
 * Exercises OpenCVMatrixTransform's translate, gamma and Gaussian blur, first on 13x9 bitmaps in
 * three pixel formats and then on 14-pixel-wide 16-bit frames with one, three and four channels.
 * Each case places a bright pixel at (4, 3) and a dimmer one at (0, 0) and moves them by (2, 1).
 * It then checks the moved values, the gamma curve on known inputs, and how the blur spreads the
 * bright pixel.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RenreVia.Base;
using RenreVia.Base.Interfaces;
using RenreVia.ImageProcessing;
using RenreVia.Tests.Base;
using Xunit;

namespace RenreVia.Tests.ImageProcessing
{
    /// <summary>
    /// The native warp, blur and gamma over 8-bit bitmaps (13-pixel rows, so every format is
    /// padded) and, since GDI+ here makes no 16-bit bitmaps, over 16-bit frames.
    /// </summary>
    public class OpenCVMatrixTransformTests
    {
        private const int W = 13, H = 9;

        /// <summary>
        /// Copies pixels row by row between the bitmap and a packed array of Width times GetPlanes
        /// bytes per row, skipping the stride padding. A given array is written into the bitmap;
        /// with none, the bitmap is read out.
        /// </summary>
        private static byte[] Pixels(Bitmap bm, byte[] write = null)
        {
            var bd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
            var row = bm.Width * bm.PixelFormat.GetPlanes();
            var all = write ?? new byte[row * bm.Height];
            for (var y = 0; y < bm.Height; y++)
                if (write != null) Marshal.Copy(all, y * row, bd.Scan0 + y * bd.Stride, row);
                else Marshal.Copy(bd.Scan0 + y * bd.Stride, all, y * row, row);
            bm.UnlockBits(bd);
            return all;
        }

        [Fact]
        public void ShiftsBlursAndGammasBitmapsAndFramesOfEachLayout()
        {
            // A translation by 2 in x and 1 in y, so the pixel at (4, 3) should land at (6, 4).
            var shift = new Matrix(1, 0, 0, 1, 2, 1);
            foreach (var format in new[] { PixelFormat.Format8bppIndexed, PixelFormat.Format24bppRgb, PixelFormat.Format32bppArgb })
            {
                var n = format.GetPlanes();
                var pixels = new byte[W * H * n];
                for (var c = 0; c < n; c++)
                {
                    pixels[(3 * W + 4) * n + c] = 200;
                    pixels[c] = 64;
                }
                using (var bm = new Bitmap(W, H, format))
                {
                    Pixels(bm, pixels);
                    using (var copy = OpenCVMatrixTransform.TransformCopy(bm, shift))
                    {
                        var moved = Pixels(copy);
                        Assert.Equal(200, moved[(4 * W + 6) * n + n - 1]);
                        Assert.Equal(0, moved[(3 * W + 4) * n]);
                    }
                    // TransformCopy must leave the source bitmap untouched.
                    Assert.Equal(pixels, Pixels(bm));

                    OpenCVMatrixTransform.ApplyGamma(bm, 2);
                    var g = Pixels(bm);
                    // Gamma 2 squares the normalised value: 255 × (64/255)² ≈ 16.06 gives 16, and
                    // 255 × (200/255)² ≈ 156.9 gives 157.
                    Assert.Equal(16, g[n - 1]);
                    Assert.Equal(157, g[(3 * W + 4) * n]);

                    OpenCVMatrixTransform.GaussianBlur(bm, 1);
                    var b = Pixels(bm);
                    Assert.InRange(b[(3 * W + 4) * n], 10, 60);
                    Assert.InRange(b[(3 * W + 5) * n + n - 1], 5, b[(3 * W + 4) * n] - 1);
                    // The far corner has no bright pixel within the blur's reach, so it stays 0.
                    Assert.Equal(0, b[(8 * W + 12) * n]);
                }
            }

            foreach (var n in new[] { 1, 3, 4 })
            {
                const int w = 14;
                var values = new ushort[w * H * n];
                for (var c = 0; c < n; c++)
                {
                    values[(3 * w + 4) * n + c] = 50000;
                    values[c] = 16384;
                }
                var frame = TestFrames.Make(w, H, n == 1 ? ColourSpaceId.Mono : ColourSpaceId.RGB, n, 16, values);
                // Results are read back through a short array, since Marshal.Copy has no ushort
                // overload, and cast to ushort for the checks.
                var result = new short[values.Length];
                OpenCVMatrixTransform.Transform(frame, shift);
                OpenCVMatrixTransform.ApplyGamma(frame, 2);
                Marshal.Copy(frame.Buffer, result, 0, result.Length);
                // 50000² / 65535 ≈ 38147.9 and 16384² / 65535 ≈ 4096.06 are the shifted bright and
                // dim pixels after gamma 2. The dim one has moved from (0, 0) to (2, 1).
                Assert.InRange((ushort)result[(4 * w + 6) * n + n - 1], 38147, 38148);
                Assert.Equal(4096, (ushort)result[(1 * w + 2) * n]);
                Assert.Equal(0, result[(3 * w + 4) * n]);

                OpenCVMatrixTransform.GaussianBlur(frame, 1);
                Marshal.Copy(frame.Buffer, result, 0, result.Length);
                Assert.InRange((ushort)result[(4 * w + 6) * n], 2000, 10000);
                Assert.InRange((ushort)result[(4 * w + 7) * n + n - 1], 1000, (ushort)result[(4 * w + 6) * n] - 1);
            }
        }
    }
}
