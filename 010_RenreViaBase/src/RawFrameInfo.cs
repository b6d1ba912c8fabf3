/*
 * Carries a frame's geometry, pixel format and camera metadata along with a creation timestamp. It
 * also offers a field-by-field IEquatable comparison and a combined hash.
 */
using System;
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public class RawFrameInfo : IEquatable<RawFrameInfo>
    {
        public RawFrameInfo()
        {
            TimeStamp = HighResolutionDateTime.UtcNow;
        }

        public bool Equals(RawFrameInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Nullable doubles are compared through Equals, so two nulls count as equal. TimeStamp
            // is not compared, so frames taken at different times can still be equal.
            return Width == other.Width && Height == other.Height && ColourSpace == other.ColourSpace && Binning == other.Binning && PixelSize.Equals(other.PixelSize) && SensorTemp.Equals(other.SensorTemp) && string.Equals(CameraName, other.CameraName) && BytesPerPixel == other.BytesPerPixel && BitDepth == other.BitDepth && EffectiveBitDepth == other.EffectiveBitDepth && ColorPlanes == other.ColorPlanes;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public ColourSpaceId ColourSpace { get; set; }
        public double? ExposureMs { get; set; }
        public int Binning { get; set; }
        public double? PixelSize { get; set; }
        public double? SensorTemp { get; set; }
        public string CameraName { get; set; }
        public int BytesPerPixel { get; set; }
        public int BitDepth { get; set; }
        public int EffectiveBitDepth { get; set; }
        public int ColorPlanes { get; set; }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            // Each step multiplies the running hash by 397 and XORs in the next field. For
            // example, Width 2 and Height 3 give 794 ^ 3 = 793 before ColourSpace is mixed in.
            return ((((((((((Width * 397 ^ Height) * 397 ^ (int)ColourSpace) * 397 ^ ExposureMs.GetHashCode()) * 397 ^ Binning) * 397 ^ PixelSize.GetHashCode()) * 397 ^ SensorTemp.GetHashCode()) * 397 ^ (CameraName?.GetHashCode() ?? 0)) * 397 ^ BytesPerPixel) * 397 ^ BitDepth) * 397 ^ EffectiveBitDepth) * 397 ^ ColorPlanes;
        }
        /// <summary>
        /// Set in the constructor but publicly settable, so a caller can overwrite it with the
        /// actual capture time.
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
