/*
 * Describes one capture mode: compression, frame rate, size, list index and binning, plus a
 * Description text that the resolution control displays and may extend with a binning suffix.
 * Equality and hashing cover compression, frame rate, width, height and both bin factors, and
 * leave out Index and Description. ScoreDifferenceFrom gives a distance between two modes, where a
 * lower score means a closer match.
 */
using System;
using System.Drawing;
using DirectShowLib;

namespace RenreVia.Cameras.NewDirectShow
{
    [System.Diagnostics.DebuggerDisplay("{Description} , {FrameRate}, {Compression}")]
    public class ModeInfo
    {
        public readonly string Compression;
        public string Description;

        public readonly float FrameRate;
        public readonly int Height;
        public readonly int Index;
        public readonly int Width;

        /// <summary>
        /// Set once the binning suffix has been appended, so repeated UpdateDescriptionForBinning
        /// calls add it only once.
        /// </summary>
        bool _descUpdated;


        public override string ToString()
        {

            return string.Format("{0}x{1} {2} at {3} fps", Width, Height, Compression, FrameRate);
        }

        public static bool operator ==(ModeInfo left, ModeInfo right)
        {
            // Two nulls are equal and a null and a non-null are not; otherwise the instance Equals
            // decides.
            return Equals(left, null) && Equals(right, null) || !Equals(left, null) && left.Equals(right);
        }

        public static bool operator !=(ModeInfo left, ModeInfo right)
        {
            return !(left == right);
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type is required, so an instance of a subclass never equals a ModeInfo.
            if (obj.GetType() != typeof(ModeInfo))
                return false;
            return Equals((ModeInfo)obj);
        }

        public string Binning
        {
            get
            {
                // Formats the bin factors as "X,Y", e.g. "2,2"; ScoreDifferenceFrom compares these
                // strings.
                return String.Format("{0},{1}", XBin, YBin);
            }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public ModeInfo(int index, string compression, float frameRate, int width, int height, int xbin = 1, int ybin = 1)
        {
            XBin = xbin;
            YBin = ybin;

            Compression = compression;
            FrameRate = frameRate;

            // A negative height, as used for top-down bitmaps, is stored as its absolute value, so
            // size comparisons ignore orientation.
            Height = Math.Abs(height);
            Index = index;
            Width = width;


        }

        /// <summary>
        /// Index is not compared here, nor hashed in GetHashCode, so equal modes at different
        /// indexes hash alike.
        /// </summary>
        public bool Equals(ModeInfo other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Compression, Compression) &&
                   other.FrameRate.Equals(FrameRate) &&
                   other.Height == Height &&
                   other.Width == Width &&
                   XBin == other.XBin && YBin == other.YBin;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = (Compression != null ? Compression.GetHashCode() : 0);
                // Each field is folded in by multiplying by 397 and xor-ing; unchecked lets the
                // product wrap on overflow instead of throwing.
                result = (result * 397) ^ FrameRate.GetHashCode();
                result = (result * 397) ^ Height;
                result = (result * 397) ^ Width;
                result = (result * 397) ^ XBin;
                result = (result * 397) ^ YBin;
                return result;
            }
        }

        public int XBin { get; } //X bin id
        public int YBin { get;  } //Y bin id


        public void UpdateDescriptionForBinning()
        {
            // Only modes with a bin factor above 1 get the suffix.
            if (XBin > 1 || YBin > 1)
            {
                if (!_descUpdated)
                {
                    Description += string.Format(Resources.ResolutionPropertyControl_SearchForBinnedModes___Bin__0_x_1__, XBin, YBin);
                    _descUpdated = true;
                }
            }
        }

        public int ScoreDifferenceFrom(ModeInfo targetMode)
        {
            // Adds the width and height differences to ten times the frame-rate gap (truncated). A
            // binning mismatch adds 5000 and a compression mismatch 2000, so those outweigh most
            // size and rate differences. E.g. 640x480 at 30 fps against 800x600 at 25 fps, with
            // the same binning and compression, scores 160 + 120 + 50 = 330.
            int score = Math.Abs(targetMode.Width - Width) + Math.Abs(targetMode.Height - Height);
            score += (int)(10 * Math.Abs(targetMode.FrameRate - FrameRate));
            if (targetMode.Binning != Binning)
                score += 5000;
            if (targetMode.Compression != Compression)
                score += 2000;

            return score;
        }

    }
}
