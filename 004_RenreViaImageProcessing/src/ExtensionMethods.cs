/*
 * Extension helpers for bitmaps, points, 2D affine matrices and simple statistics. ToFormat
 * re-renders a bitmap into another pixel format. The Matrix3x3 helpers read rotation, scale, skew,
 * offset and rotation centre from the upper-left 2x2 block and the translation column (V02, V12).
 * Median and Quartiles sort the values and take middle elements, and QuartileStats uses the result
 * to test whether a value lies in a band around the median.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using AForge.Imaging;
using AForge.Imaging.Filters;
using AForge.Math.Geometry;
using AForge.Math;
using RenreVia;
using RenreVia.Base;

namespace RenreVia.ImageProcessing
{
    public static class ExtensionMethods
    {
        public static Bitmap ToFormat(this Bitmap source, PixelFormat targetFormat)
        {
            // Only 8bpp indexed is treated as grayscale; every other target format is produced by
            // redrawing the source into a new bitmap of the same size. Neither branch modifies the
            // source.
            bool isMono = targetFormat == PixelFormat.Format8bppIndexed;
            if (isMono)
            {
                Grayscale gs = new Grayscale(0.2125, 0.7154, 0.0721);
                return gs.Apply(source);
            }
            else
            {
                Bitmap result = BufferFrame.CreateBitmap(source.Width, source.Height, targetFormat);
                using (Graphics gr = Graphics.FromImage(result))
                {
                    gr.DrawImage(source, new Rectangle(0, 0, result.Width, result.Height));
                }
                return result;
            }
        }
        public static Vector2 ToVector(this PointF target)
        {
            return new Vector2(target.X, target.Y);
        }
        public static PointF ToPointF(this Vector3 target)
        {
            return new PointF(target.X, target.Y);
        }

        public static PointF Offset(this PointF target, float dx, float dy)
        {
            return new PointF(target.X + dx, target.Y + dy);
        }


        public static PointF GetCenterOfRotation(this Matrix3x3 target)
        {
            // Reads the matrix as a rotation [[pa, -pb], [pb, pa]] plus a translation (pc, pd) and
            // solves for the point it leaves in place. pdiv equals the determinant of I - R only
            // when pa² + pb² = 1, so unit scale is assumed. Example: 90° about (1, 0) gives pa =
            // 0, pb = 1, pc = 1, pd = -1, so px = 2/2 = 1 and py = 0/2 = 0. With no rotation pa =
            // 1, and the division yields infinity or NaN.
            double pa = 0.5 * (target.V00 + target.V11);
            double pb = 0.5 * (target.V10 - target.V01);

            double pc = target.V02;
            double pd = target.V12;

            double pdiv = 2 * (1 - pa);
            double px = ((1 - pa) * pc - pb * pd) / pdiv;
            double py = (pb * pc + (1 - pa) * pd) / pdiv;

            return new PointF((float)px, (float)py);

        }
        public static float GetRotation(this Matrix3x3 target)
        {
            // The angle of the first column, in radians from -π to π.
            return (float)Math.Atan2(target.V10, target.V00);
        }
        public static float GetRotationDegrees(this Matrix3x3 target)
        {
            return GetRotation(target).ToDegrees();
        }
        public static float ToDegrees(this float f)
        {
            return (float)(f * 180d / Math.PI);
        }
        public static float MeanFWHM(this List<StarInfo> stars)
        {
            // NaN entries are skipped so they cannot poison the average; an empty list, or one
            // holding only NaN values, returns NaN.
            var vals = stars.Where(x => !float.IsNaN(x.FWHM)).Select(x => x.FWHM).ToList();
            if (!vals.Any())
                return float.NaN;
            return vals.Average();
        }

        public static float GetXScale(this Matrix3x3 target)
        {
            return (float)Math.Sqrt(target.V00 * target.V00 + target.V10 * target.V10);
        }

        public static float GetScale(this Matrix3x3 target)
        {
            // This is the square root of the absolute 2x2 determinant, so a uniform scale of 2,
            // with or without rotation, gives determinant 4 and returns 2; Abs hides the sign of a
            // mirrored matrix.
            return (float)Math.Sqrt(Math.Abs((target.V00 * target.V11) - (target.V10 * target.V01)));
        }

        public static float GetSkew(this Matrix3x3 target)
        {
            // This is zero for any rotation with uniform scale, since then |V00| = |V11| and |V10|
            // = |V01|. Shear or unequal axis scales make it positive, and dividing by GetScale
            // removes overall size.
            return ((float)Math.Abs(Math.Abs(target.V00) - Math.Abs(target.V11))+ (float)Math.Abs(Math.Abs(target.V10) - Math.Abs(target.V01))) / target.GetScale();
        }

        public static SizeF GetOffset(this Matrix3x3 target, float x0 = 0, float y0 = 0)
        {
            // With the default x0 = y0 = 0 both sine terms vanish and the result is just (V02,
            // V12); the y0 term goes into Width and the x0 term into Height.
            float rotation = target.GetRotation();
            float offy = (float)(y0 * -1f * Math.Sin(rotation));
            float offx = (float)(x0 * Math.Sin(rotation));
            return new SizeF(target.V02 + offy, target.V12 + offx);
        }

        public static double? Median<TColl, TValue>(this IEnumerable<TColl> source, Func<TColl, TValue> selector)
        {
            return (from item in source select selector(item)).Median();
        }
        public static double? Median<T>(this IEnumerable<T> source)
        {
            if (Nullable.GetUnderlyingType(typeof(T)) != null)
            {
                source = source.Where(x => x != null);
            }

            source = source.OrderBy(n => n);

            var list = source as IList<T> ?? source.ToList();

            int count = list.Count();

            if (count == 0)
                return null;

            // Even counts average the two middle elements. For example, {3, 1, 4, 2} sorts to 1,
            // 2, 3, 4, midpoint = 2, and the result is (2 + 3) / 2 = 2.5.
            int midpoint = count / 2;
            if (count % 2 == 0)
                return (Convert.ToDouble(list.ElementAt(midpoint - 1)) + Convert.ToDouble(list.ElementAt(midpoint))) / 2;
            else
                return Convert.ToDouble(list.ElementAt(midpoint));
        }

        public static QuartileStats Quartiles<T>(this IEnumerable<T> source)
        {
            if (Nullable.GetUnderlyingType(typeof(T)) != null)
            {
                source = source.Where(x => x != null);
            }

            source = source.OrderBy(n => n);

            var list = source as IList<T> ?? source.ToList();

            int count = list.Count();

            if (count == 0)
                return null;

            // Positions come from integer division of the count. For 8 items q1 = 2, q2 = 4 and q3
            // = 6, and with an even count each quartile averages that element with the one before
            // it, e.g. Q1 = (list[1] + list[2]) / 2.
            int q1 = count / 4;
            double s1;
            // The q1 > 0 guard stops a two-item list from reading index -1; such a list takes
            // list[0] instead.
            if (count % 2 == 0 && q1 > 0)
                s1 = (Convert.ToDouble(list.ElementAt(q1 - 1)) + Convert.ToDouble(list.ElementAt(q1))) / 2;
            else
                s1 = Convert.ToDouble(list.ElementAt(q1));

            int q3 = (count * 3) / 4;
            double s3;
            if (count % 2 == 0)
                s3 = (Convert.ToDouble(list.ElementAt(q3 - 1)) + Convert.ToDouble(list.ElementAt(q3))) / 2;
            else
                s3 = Convert.ToDouble(list.ElementAt(q3));

            double s2;
            int q2 = count / 2;
            if (count % 2 == 0)
                s2 = (Convert.ToDouble(list.ElementAt(q2 - 1)) + Convert.ToDouble(list.ElementAt(q2))) / 2;
            else
                s2 = Convert.ToDouble(list.ElementAt(q2));

            // Q0 and Q4 are the smallest and largest values, taken from the ends of the sorted
            // list.
            return new QuartileStats(Convert.ToDouble(list.First()), s1, s2, s3, Convert.ToDouble(list.Last()));
        }


        /// <summary>
        /// Halves [lo, hi] using the default comparer, then moves one step right if the element
        /// reached is still less than value. An empty list gives 0, and a null list throws.
        /// </summary>
        static int BinarySearch<T>(IList<T> list, T value)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            if (list.Count == 0)
                return 0;

            var comp = Comparer<T>.Default;
            int lo = 0, hi = list.Count - 1;
            while (lo < hi)
            {
                int m = (hi + lo) / 2;  // this might overflow; be careful.
                if (comp.Compare(list[m], value) < 0) lo = m + 1;
                else hi = m - 1;
            }
            if (comp.Compare(list[lo], value) < 0) lo++;
            return lo;
        }


        public static int FindFirstIndexGreaterThanOrEqualTo<T, U>(this SortedList<T, U> sortedList, T key)
        {
            return BinarySearch<T>(sortedList.Keys, key);
        }


    }
    public class QuartileStats
    {
        public double Q0 { get; }
        public double Q1 { get; }
        public double Q2 { get; }
        public double Q3 { get; }
        public double Q4 { get; }

        public QuartileStats(double q0, double q1, double q2, double q3, double q4)
        {
            Q0 = q0;
            Q1 = q1;
            Q2 = q2;
            Q3 = q3;
            Q4 = q4;
        }

        public bool IsInRange(double value, double factor = 1)
        {
            // Accepts values from Q2 - (Q2 - Q1) * factor to Q2 + (Q3 - Q2) * factor, inclusive.
            // With Q1 = 2, Q2 = 5, Q3 = 9 and factor 2, the band is -1 to 13.
            if (value > Q2 + ((Q3 - Q2) * factor))
                return false;
            if (value < Q2 - ((Q2 - Q1) * factor))
                return false;
            return true;
        }
    }

}
