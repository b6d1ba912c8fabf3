using System.Diagnostics;
using System.Windows.Media;
using RenreVia.Translation;

namespace RenreVia.Base.PropertyControls
{
    /// <summary>
    /// A category label: Name is the untranslated key and DisplayName is its translation.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class CategoryName
    {
        public string Name { get; }

        public Brush Background { get; }

        /// <summary>
        /// Internal, so only this assembly can create categories.
        /// </summary>
        internal CategoryName(string name, Brush background = null)
        {
            // A null background becomes transparent, so Background is never null.
            Background = background ?? Brushes.Transparent;
            Name = name;
            // Translated once here and never refreshed. DisplayName has no setter.
            DisplayName = TranslationProvider.Instance.Translate(name, TranslationCategory.Controls);
        }

        public string DisplayName { get; }
    }

    /// <summary>
    /// CategoryName does not override equality, and ControlMap compares names with ==. Categories
    /// therefore match by reference: always use these shared instances. A new CategoryName with the
    /// same text is a different key.
    /// </summary>
    public static class CategoryNames
    {
        public static readonly CategoryName CaptureFormatAndArea = new CategoryName("Capture Format and Area", Brushes.LightGray);
        public static readonly CategoryName CameraControls = new CategoryName("Camera Controls", Brushes.AntiqueWhite);
        public static readonly CategoryName ImageControls = new CategoryName("Image Controls", Brushes.AliceBlue);
        public static readonly CategoryName DisplayControls = new CategoryName("Display Histogram Stretch", Brushes.LightPink);
        public static readonly CategoryName ProcessingControls = new CategoryName("Processing Controls", Brushes.DarkKhaki);
        public static readonly CategoryName ThermalControls = new CategoryName("Thermal Controls", Brushes.LightSkyBlue);
        public static readonly CategoryName MiscControls = new CategoryName("Misc Controls", Brushes.Thistle);
        public static readonly CategoryName WhiteBalance = new CategoryName("White Balance", Brushes.White);
        public static readonly CategoryName GPSControls = new CategoryName("GPS Controls", Brushes.PowderBlue);
        /// <summary>
        /// This name comes from a resource string instead of a literal. It still goes through
        /// Translate like the others.
        /// </summary>
        public static readonly CategoryName Preprocessing = new CategoryName(Resource.BaseImageProvider_GetControls_Preprocessing, Brushes.Lavender);
        public static readonly CategoryName ScopeControls = new CategoryName("Scope Controls", Brushes.LemonChiffon);
        public static readonly CategoryName TestingControls = new CategoryName("Testing Controls", Brushes.Thistle);

        // For DirectShow cameras
        public static readonly CategoryName VideoFormat = new CategoryName("Video Format", Brushes.LightGray);
        public static readonly CategoryName CameraControl = new CategoryName("Camera Control", Brushes.AntiqueWhite);
        public static readonly CategoryName VideoProcAmp = new CategoryName("Video Proc Amp", Brushes.AliceBlue);
        public static readonly CategoryName VideoCaptureFilter = new CategoryName("Video Capture Filter", Brushes.DarkSeaGreen);
        public static readonly CategoryName CaptureProfiles = new CategoryName("Capture Profiles", Brushes.Transparent);
    }
}
