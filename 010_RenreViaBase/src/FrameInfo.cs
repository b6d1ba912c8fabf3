/*
 * Describes a frame's geometry, pixel layout and capture metadata. The constructor fixes the
 * layout fields, stamps EndTimeStamp with the current UTC time and runs Validate, so an
 * inconsistent layout throws at construction. Every failure goes through ThrowStateInvalid, which
 * logs before throwing InvalidOperationException. Metadata such as exposure, binning, gain and
 * timestamps stays settable and can be copied from another instance with CopyInfoFrom. The colour
 * space changes only through SetBayerColourSpaceId, which applies the flip state stored by
 * SetFlip, or through the dark-frame load path, which revalidates.
 */
using RenreVia.Base.Interfaces;
using RenreVia.Base.Utilities;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;

namespace RenreVia.Base
{
    public class FrameInfo : IEquatable<FrameInfo>, IColourSpace
    {

        /// <summary>
        /// CopyInfoFrom replaces this object with a clone, and FitsHeaders reads through whichever
        /// instance is current at the time.
        /// </summary>
        public ExtendedFrameData ExtendedFrameData { get; set; } = new ExtendedFrameData();

        /// <summary>
        /// Extra FITS header cards from the camera (keyword to value), kept with the extended data.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> FitsHeaders => ExtendedFrameData.AdditionalInfo;

        public FrameInfo(int width, int height, RenreVia.Base.Interfaces.ColourSpaceId colourSpace, int planes, int bitDepth, int bytesPerPixel,
            int effectiveBitDepth, bool isPacked, string cameraName, string colourSpaceName)
        {
            Width = width;
            Height = height;
            ColourSpaceId = colourSpace;
            ColorPlanes = planes;
            BitDepth = bitDepth;
            BytesPerPixel = bytesPerPixel;
            EffectiveBitDepth = effectiveBitDepth;
            IsPacked = isPacked;
            CameraName = cameraName;
            ColourSpaceName = colourSpaceName;
            EndTimeStamp = HighResolutionDateTime.UtcNow;
            Validate();
        }

        /// <summary>
        /// Compares layout, binning, pixel size and camera name; exposure, gain, temperature and
        /// timestamps take no part.
        /// </summary>
        public bool Equals(FrameInfo other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Width == other.Width
                && Height == other.Height
                && ColourSpaceId == other.ColourSpaceId
                && XBinning == other.XBinning
                && YBinning == other.YBinning
                && PixelSize.Equals(other.PixelSize)
                && string.Equals(CameraName, other.CameraName)
                && BytesPerPixel == other.BytesPerPixel
                && BitDepth == other.BitDepth
                && EffectiveBitDepth == other.EffectiveBitDepth
                && ColorPlanes == other.ColorPlanes;
        }

        /// <summary>
        /// Folds each field in by multiplying by 397 and then XOR-ing. unchecked lets the
        /// multiplication wrap instead of throwing, even when overflow checking is enabled.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Width;
                hashCode = (hashCode * 397) ^ Height;
                hashCode = (hashCode * 397) ^ (int)ColourSpaceId;
                hashCode = (hashCode * 397) ^ ExposureMs.GetHashCode();
                hashCode = (hashCode * 397) ^ XBinning;
                hashCode = (hashCode * 397) ^ YBinning;
                hashCode = (hashCode * 397) ^ PixelSize.GetHashCode();
                hashCode = (hashCode * 397) ^ (CameraName != null ? CameraName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ BytesPerPixel;
                hashCode = (hashCode * 397) ^ BitDepth;
                hashCode = (hashCode * 397) ^ EffectiveBitDepth;
                hashCode = (hashCode * 397) ^ ColorPlanes;
                return hashCode;
            }
        }

        public sealed override string ToString()
        {
            return string.Format("({0}x{1}, {2}, BitDepth={3}, ColorPlanes={4}, EffectiveBitDepth={5}, BytesPerPixel={6}, Binning={7}x{8}",
                   Width, Height, ColourSpaceId, BitDepth, ColorPlanes, EffectiveBitDepth, BytesPerPixel, XBinning, YBinning);
        }


        /// <summary>
        /// Logs the reason and the ToString summary, then always throws, so no caller continues
        /// past it.
        /// </summary>
        private void ThrowStateInvalid(string message)
        {
            Logger.Error("Bad FrameInfo due to " + message);
            Logger.Info(ToString());
            throw new InvalidOperationException(message);
        }

        public int Width { get; }

        public int Height { get; }

        public ColourSpaceId ColourSpaceId { get; private set; }

        public double? ExposureMs { get; set; }

        public int XBinning { get; set; }

        public int YBinning { get; set; }

        public SizeF? PixelSize { get; set; }

        public double? SensorTemp { get; set; }

        public string CameraName { get; set; }

        public int BytesPerPixel { get; }

        public int BitDepth { get; }

        public int EffectiveBitDepth { get; set; }

        public string ColourSpaceName { get; }

        public int ColorPlanes { get; }

        /// <summary>
        /// Uses integer division: 6 bytes per pixel over 3 planes gives 2. Zero planes throws
        /// DivideByZeroException here, and Validate reaches this before its divisibility check.
        /// </summary>
        public int BytesPerPixelElement => BytesPerPixel / ColorPlanes;

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public DateTime EndTimeStamp { get; set; }

        public DateTime? GPSStartTimeStamp { get; set; }

        public DateTime? GPSEndTimeStamp { get; set; }

        public bool IsPacked { get; }

        public bool IsRaw => ColourSpaceId.IsRaw();

        public bool IsDuplicate { get; set; }

        public bool Signed { get; set; }

        /// <summary>
        /// For example, an RGB frame with effective depth 12 and 3 planes shows "RGB36", and a
        /// one-plane raw frame with effective depth 16 shows "RAW16".
        /// </summary>
        public string DisplayName => $"{GetColorSpacePrefix()}{EffectiveBitDepth * ColorPlanes}";
        public double? Gain { get; set; }
        public double? BlackLevel { get; set; }

        /// <summary>
        /// Assumes rows are packed with no padding: 1000 pixels at 6 bytes each give 6000.
        /// </summary>
        public int Stride => Width * BytesPerPixel;

        public Size Size => new Size(Width, Height);

        public string FrameType { get; set; }
        public DateTime? FrameStartTime { get; set; }
        public bool FullDataPopulated { get; set; }

        private string GetColorSpacePrefix()
        {
            if (IsRaw)
                return "RAW";
            return ColorPlanes == 1 ? "MONO" : "RGB";
        }

        /// <summary>
        /// Depth 8 maps by plane count to 8-bit formats. Any other depth up to 16, including depths
        /// below 8, maps to 16-bit-per-channel formats. Depths above 16 and plane counts other than
        /// 1, 3 or 4 throw.
        /// </summary>
        public PixelFormat GetPixelFormat()
        {
            if (BitDepth == 8)
            {
                switch (ColorPlanes)
                {
                    case 1: return PixelFormat.Format8bppIndexed;
                    case 3: return PixelFormat.Format24bppRgb;
                    case 4: return PixelFormat.Format32bppRgb;
                    default: ThrowStateInvalid($"Unexpected number of planes {ColorPlanes}"); break;
                }
            }
            else if (BitDepth <= 16)
            {
                switch (ColorPlanes)
                {
                    case 1: return PixelFormat.Format16bppGrayScale;
                    case 3: return PixelFormat.Format48bppRgb;
                    case 4: return PixelFormat.Format64bppArgb;
                }

                ThrowStateInvalid($"Unexpected number of planes {ColorPlanes}");
            }

            ThrowStateInvalid($"Bit Depth {BitDepth} is not between 8 and 16 inclusive");
            // Never reached, because ThrowStateInvalid always throws; it only satisfies the rule
            // that every path returns a value.
            return PixelFormat.Undefined;
        }

        /// <summary>
        /// Adds an equal BitDepth to the shape check below.
        /// </summary>
        public bool CompatibleWith(FrameInfo other) => SamePelCountAs(other) && other.BitDepth == BitDepth;

        public bool SamePelCountAs(FrameInfo other) => other.Width == Width && other.ColorPlanes == ColorPlanes && other.Height == Height;

        /// <summary>
        /// Allowed only when the current space is raw or Mono and the new one is raw; any other
        /// combination throws. The new value is adjusted by the flip flags, so SetFlip must be
        /// called first for flips to count.
        /// </summary>
        public void SetBayerColourSpaceId(ColourSpaceId value)
        {
            if ((ColourSpaceId.IsRaw() || ColourSpaceId == ColourSpaceId.Mono) && value.IsRaw())
            {
                ColourSpaceId = value.AdjustForFlip(_horizFlip, _vertFlip);
            }
            else
            {
            ThrowStateInvalid($"Attempting to set the colourspaceID on an existing frame to {value} when existing value was {ColourSpaceId}.");
            }
        }

        /// <summary>
        /// The new value is assigned before Validate runs, so if validation throws, the object
        /// keeps the rejected value.
        /// </summary>
        public void ForceSetColourSpaceIdOnDarkFrameLoad(ColourSpaceId infoColourSpaceId)
        {
            ColourSpaceId = infoColourSpaceId;
            Validate();
        }
        private bool _vertFlip;
        private bool _horizFlip;

        /// <summary>
        /// Checks run in this order: effective depth not above bit depth, bit depth fitting in the
        /// element size, bytes per pixel divisible by planes, then planes matching the colour
        /// space. For instance, a 12-bit frame with one byte per element fails the second check.
        /// Colour spaces not listed here, including the other Bayer variants, throw.
        /// </summary>
        private void Validate()
        {
            if (EffectiveBitDepth > BitDepth)
                ThrowStateInvalid($"Effective Bit Depth is bigger than bit depth");

            if (BitDepth > BytesPerPixelElement * 8)
                ThrowStateInvalid($"Declared bit depth cannot fit in {BytesPerPixelElement} bytes per pixel element");

            if (BytesPerPixel % ColorPlanes != 0)
                ThrowStateInvalid($"Bytes per pixel ({BytesPerPixel} should be a multiple of colour plane count ({ColorPlanes}");

            switch (ColourSpaceId)
            {
                case RenreVia.Base.Interfaces.ColourSpaceId.Mono:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_RGGB:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_GRBG:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_GBRG:
                case RenreVia.Base.Interfaces.ColourSpaceId.Bayer_BGGR:
                    if (ColorPlanes != 1)
                        ThrowStateInvalid($"Expected 1 colour plane for a {ColourSpaceId} image but have {ColorPlanes}");
                    break;
                case RenreVia.Base.Interfaces.ColourSpaceId.RGB:
                    if (ColorPlanes < 3 || ColorPlanes > 4)
                        ThrowStateInvalid($"Expected 3 or 4 colour planes for an RGB image but have {ColorPlanes}");
                    break;
                
                default:
                    ThrowStateInvalid($"ColourSpaceId {ColourSpaceId} is unexpected.");
                    break;
            }
        }

        /// <summary>
        /// Read only by SetBayerColourSpaceId; setting it does not change the current colour space.
        /// </summary>
        public void SetFlip(bool horizFlip, bool vertFlip)
        {
            _horizFlip = horizFlip;
            _vertFlip = vertFlip;
        }

        /// <summary>
        /// Stores a clone of the extended data rather than the same reference. Layout, exposure and
        /// timestamps are left as they were.
        /// </summary>
        public void CopyInfoFrom(FrameInfo rawFrameInfo)
        {
            this.ExtendedFrameData = (ExtendedFrameData) rawFrameInfo.ExtendedFrameData.Clone();
            Gain = rawFrameInfo.Gain;
            BlackLevel = rawFrameInfo.BlackLevel;
            PixelSize = rawFrameInfo.PixelSize;
            XBinning = rawFrameInfo.XBinning;
            YBinning = rawFrameInfo.YBinning;
            CameraName = rawFrameInfo.CameraName;
            SensorTemp = rawFrameInfo.SensorTemp;
        }
    }
}
