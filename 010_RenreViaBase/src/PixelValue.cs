/*
 * Holds what is known about one image pixel. That is its coordinates plus an optional luminance, a
 * raw value with its channel letter, and RGB values. Each optional value stays null until its
 * setter runs, and GetLines emits a group of lines only once that group is set, so the painted box
 * grows with what the caller filled in. Paint places the box 15 px from the given point and flips
 * it to the other side when it would cross the clip rectangle's right or bottom edge.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RenreVia.Base
{
    public class PixelValue
    {
        private int? _raw, _red, _green, _blue, _lum;
        private char? _channel;
        private readonly int _x, _y;

        public PixelValue(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public override string ToString()
        {
            return $"R: {_red} G: {_green} B: {_blue} RAW: {_raw} LUM: {_lum} CHAN: {_channel}";
        }

        public void Paint(IGraphics g, float xpos, float ypos, Font f, RectangleF clipRectangle)
        {
            var lines = GetLines().ToList();
            if (lines.Any())
            {
                // The box height is estimated from the first line's size times the line count.
                // Each line is measured again when it is drawn.
                var size = g.MeasureString(lines.First().Item1, f);
                var height = size.Height * lines.Count;
                // Example: xpos 900, text width 120, clip right 1000 gives 900 + 120 + 15 > 1000,
                // so xpos becomes 900 - 135 = 765.
                if (xpos + size.Width + 15 > clipRectangle.Right)
                {
                    xpos -= size.Width + 15;
                }
                else
                {
                    xpos += 15;
                }
                if (ypos + height + 15 > clipRectangle.Bottom)
                {
                    ypos -= height + 15;
                }
                else
                {
                    ypos += 15;
                }
                foreach (var line in lines)
                {
                    var sz = g.MeasureString(line.Item1, f);
                    // The black backing rectangle keeps the coloured text readable over any image
                    // content.
                    g.FillRectangle(Brushes.Black, new RectangleF(xpos, ypos, sz.Width, sz.Height));
                    g.DrawString(line.Item1, f, line.Item2, xpos, ypos);
                    ypos += sz.Height;
                }
            }
        }

        private IEnumerable<(string, Brush)> GetLines()
        {
            // The ",5" format right-aligns each value in five characters so the columns line up.
            yield return ($"X   : {_x,5}", Brushes.Yellow);
            yield return ($"Y   : {_y,5}", Brushes.Yellow);
            if (_lum.HasValue)
            {
                yield return ($"LUM : {_lum,5}", Brushes.White);
            }
            if (_raw.HasValue)
            {
                yield return ($"RAW : {_raw,5}", Brushes.White);
                yield return ($"CHN : {_channel,5}", Brushes.White);
            }
            // Only red is tested because SetRgb always sets all three channels together.
            if (_red.HasValue)
            {
                yield return ($"R   : {_red,5}", Brushes.Red);
                yield return ($"G   : {_green,5}", Brushes.Green);
                yield return ($"B   : {_blue,5}", Brushes.DodgerBlue);
            }
        }

        public void SetLum(int value)
        {
            _lum = value;
        }

        public void SetRgb(int r, int g, int b)
        {
            _red = r;
            _green = g;
            _blue = b;
        }
        public void SetRgb(int[] rgb)
        {
            // The array is taken in blue, green, red order. Example: {10, 20, 30} sets R 30, G 20,
            // B 10.
            SetRgb(rgb[2],
                rgb[1],
                rgb[0]);
        }
        public void SetRaw(int raw, char channel)
        {
            _raw = raw;
            _channel = channel;
        }
    }
}
