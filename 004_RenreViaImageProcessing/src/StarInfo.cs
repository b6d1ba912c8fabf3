/*
 * Describes one star: its position, its brightness, an outline rectangle and optional measurements
 * such as FWHM. A star is built from numbers, from a comma-separated "x,y,brightness" line, from
 * an AForge blob, or as a shifted copy of another star. Offset and ScaleX return such copies.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using AForge.Imaging;


namespace RenreVia.ImageProcessing
{
    [DebuggerDisplay("{Position}, {Brightness}, {FWHM}")]
    public class StarInfo : Positioned
    {
        public StarInfo(float x, float y, float brightness, int index) : base(x, y)
        {
            Brightness = brightness;
            Index = index;
            BoundingBox = CalcBoundingBox();
        }

        public StarInfo(string lineText, int index) : base(ParsePosition(lineText))
        {
            // Only the first three fields are read; a line with fewer than three fields raises an
            // index error.
            var parts = lineText.Split(new[] {','});
            Brightness = Single.Parse(parts[2], NumberStyles.Any, CultureInfo.InvariantCulture);
            Index = index;
            BoundingBox = CalcBoundingBox();
        }

        private Rectangle CalcBoundingBox()
        {
            // The box grows with brightness: a brightness of 3 gives a side of 2, and inflating by
            // 3 each way yields a 6x6 box around the rounded position.
            var side = (int)Math.Ceiling(Brightness / 1.5);
            var rect = new Rectangle((int)Math.Round(Position.X), (int)Math.Round(Position.Y),0,0);
            rect.Inflate(side + 1, side + 1);
            return rect;
        }

        public int Index { get; }

        private static PointF ParsePosition(string lineText)
        {
            var parts = lineText.Split(new[] {','});
            return new PointF(Single.Parse(parts[0], NumberStyles.Any, CultureInfo.InvariantCulture), Single.Parse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture));
        }

        public StarInfo(Blob blob) : base(new PointF(blob.CenterOfGravity.X, blob.CenterOfGravity.Y))
        {
            Area = blob.Area;
            StarColor = blob.ColorMean;
            BoundingBox = blob.Rectangle;
            // Brightness is mean red times area times fullness, so 200 * 10 * 0.5 = 1000; Index
            // stays 0 on this path.
            Brightness = blob.ColorMean.R * blob.Area * blob.Fullness;
        }


        public StarInfo(StarInfo baseStar, Vector2 offset) : base(baseStar.Position.ToPointF().Offset(offset.X, offset.Y))
        {
            Brightness = baseStar.Brightness;
            var boundingBox = baseStar.BoundingBox;
            // The box moves by the offset truncated to whole pixels, so an offset of 2.7 shifts it
            // by 2; Index and Max are not copied.
            boundingBox.Offset((int) offset.X, (int) offset.Y);
            BoundingBox = boundingBox;

            FWHM = baseStar.FWHM;
            Dodgy = baseStar.Dodgy;
            Area = baseStar.Area;
            StarColor = baseStar.StarColor;
        }

        public Rectangle BoundingBox { get; }


        protected Color StarColor { get; }

        protected int Area { get; }

        public float FWHM { get; set; }
        public float Max { get; set; }

        public bool Dodgy { get; set; }

        public StarInfo Offset(int x, int y)
        {
            return new StarInfo(this, new Vector2(x,y));
        }

        /// <summary>
        /// Scale the X parameter of this star
        /// </summary>
        /// <param name="d">Scale factor</param>
        /// <returns>New StarInfo with scaled X</returns>
        public StarInfo ScaleX(float d)
        {
            // Adding X*(d-1) makes the new X equal to X*d: an X of 100 with d of 1.02 gains 2 and
            // ends at 102.
            var posInc = (Position.X * (d - 1));
            return new StarInfo(this, new Vector2(posInc, 0));
        }
    }
}
