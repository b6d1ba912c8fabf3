/*
 * Adjusts a requested frame size to one the camera accepts for a given bin factor. Verify first
 * rounds the request down to whole steps. It then tries a grid of offsets around that size and
 * keeps those inside the min and max bounds and, when required, with a pixel count divisible by
 * 1024. It returns the nearest survivor with a message stating the size rule, or Size.Empty with
 * an error message.
 */
using System;
using System.Linq;
using System.Drawing;
using RenreVia.Base;

namespace RenreVia.Cameras.ASI
{
    class ASISizeVerifier : ISizeVerification
    {
        private readonly bool _needMod1024PixelCount;
        private readonly int _bin;

        public ASISizeVerifier(bool needMod1024PixelCount, int bin)
        {
            _needMod1024PixelCount = needMod1024PixelCount;
            _bin = bin;
        }

        public Tuple<string, Size> Verify(Size szDesired, Size min, Size max)
        {
            // Width moves in steps of eight binned pixels and height in steps of two; with bin 2
            // that is 16 and 4, so a request of 1000x750 becomes 992x748.
            var xStep = _bin * 8;
            var yStep = _bin * 2;

            szDesired = new Size(
                szDesired.Width / xStep * xStep,
                szDesired.Height / yStep * yStep
            );

            var wBase = szDesired.Width;
            var hBase = szDesired.Height;

            // Index i covers a 32 by 32 grid, where i % 32 and i / 32 each give offsets from -16
            // to +15 steps around the rounded size.
            var s = Enumerable
                .Range(0, 1024)
                .Select(i =>
                {
                    var dw = ((i % 32) - 16) * xStep;
                    var dh = ((i / 32) - 16) * yStep;
                    return new
                    {
                        Pixels = (wBase + dw) * (hBase + dh),
                        Delta = Math.Abs(dw) + Math.Abs(dh),
                        Size = new Size(
                            wBase + dw,
                            hBase + dh
                        )
                    };
                })
                .Where(x =>
                {
                    if (x.Size.Width < min.Width || x.Size.Width > max.Width)
                        return false;

                    if (x.Size.Height < min.Height || x.Size.Height > max.Height)
                        return false;

                    if ((x.Size.Width % 8) % _bin != 0)
                        return false;

                    if ((x.Size.Height % 2) % _bin != 0)
                        return false;

                    return _needMod1024PixelCount == false || (x.Pixels % 1024) == 0;
                })
                .OrderBy(x => x.Delta)
                .FirstOrDefault();

            return s != null
                ? Tuple.Create(GetReasonMessage(), s.Size)
                : Tuple.Create("Cannot find a valid size, please select different values", Size.Empty);
        }

        private string GetReasonMessage()
        {
            return _needMod1024PixelCount
                ? "Number of pixels (width * height) must be a multiple of 1024"
                : "Width must be a multiple of 8, Height must be a multiple of 2";
        }
    }
}
